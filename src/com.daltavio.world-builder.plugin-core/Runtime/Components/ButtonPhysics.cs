/*
 * Drives a physically pressed button from trigger events. A collider that enters counts only if it
 * starts far enough from the bottom plane. While it stays, the touch base follows it along local
 * z. When its distance to the plane reaches zero, the click callbacks fire once. Colour changes go
 * out through a callback: Pushed while hovering and Clicked on a click. Normal is sent again on
 * exit, but not while the one-second post-click timer is pending. SetBottomTransform and
 * SetTouchBaseTransform must come before Setup, which measures the resting distance used to turn
 * collider distance into touch-base position. OnTriggerExit resets highlight, position and the
 * click lock for the next press.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class ButtonPhysics : MonoBehaviour
    {
        /// <summary>
        /// Subtracted from the plane distance, so the surface of a fingertip counts rather than its
        /// centre.
        /// </summary>
        private const float INDEX_FINGER_TRIGGER_RADIUS = 0.005f;

        private float m_InteractionZone = 1f;
        private float m_DeadZone = 0.1f;

        private bool m_ValidEntering = true;
        private Vector3 m_EnterPoint = Vector3.zero;
        private List<Transform> m_FollowTransforms = new List<Transform>(); // pressable Transforms that are relative to touch base

        private float m_EnterTime;
        private float m_HighlightWaitTime; // time until highlighting tiggers after entering
        private bool m_IsActive = true;
        private Transform m_TouchBaseTransform;
        private float m_TouchBaseDefault;

        //bottom of the button, defines the plane of the pressable base
        private Transform m_BottomTransform;

        //states for button
        private bool m_IsClicked = false;

        private System.Action m_Clicked;

        //highlighting and color states
        private bool m_IsHighlightActive = false;
        private System.Action<ButtonData.IndicatingColor> m_ChangeIndicatingColor;
        private Coroutine m_SetColorCoroutine;

        private float m_DistanceBottomToTouchBaseDefault;

        internal void RegisterClickedCallback(System.Action callback)
        {
            m_Clicked += callback;
        }

        internal void DeregisterClickedCallback(System.Action callback)
        {
            m_Clicked -= callback;
        }

        internal void SetTouchBaseTransform(Transform transform)
        {
            m_TouchBaseTransform = transform;
            SetTouchBasePositionToDefault();
        }

        internal void SetBottomTransform(Transform transform)
        {
            m_BottomTransform = transform;
        }
        internal void Setup()
        {
            // Both transforms must be set first. The resting distance is measured once, so later
            // moves of either transform are not reflected.
            m_DistanceBottomToTouchBaseDefault = (m_BottomTransform.position - m_TouchBaseTransform.position).magnitude;
        }

        internal void SetChangeIndicatingColor(System.Action<ButtonData.IndicatingColor> changeIndicatingColor)
        {
            m_ChangeIndicatingColor = changeIndicatingColor;
        }

        internal void SetIsActive(bool isActive)
        {
            m_IsActive = isActive;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!CheckIfInteractionIsValid(other))
            {
                return;
            }

            m_EnterPoint = other.transform.position;
            m_EnterTime = Time.time;
            float currentDistance = CalculateDistance(other.transform);

            // An entry already too close to the plane marks the whole stay as invalid until the
            // next entry. For example, 0.1 × 1 × scale 0.05 sets a minimum distance of 0.005.
            m_ValidEntering = currentDistance >= m_DeadZone * m_InteractionZone * m_TouchBaseTransform.lossyScale.z;
        }

        private void OnTriggerStay(Collider other)
        {
            if (!CheckIfInteractionIsValid(other))
            {
                return;
            }

            if (!m_ValidEntering)
            {
                return;
            }

            // Highlighting and pressing begin only once the wait after entering has passed.
            if ((m_EnterTime + m_HighlightWaitTime) <= Time.time)
            {
                if (!m_IsClicked)
                {
                    ActivateHoverHighlighting();
                }

                float currentDistance = CalculateDistance(other.transform);
                // CalculateDistance clamps at zero, so this means the plane is reached.
                // m_IsClicked allows one click per entry until exit.
                if (currentDistance <= 0 && !m_IsClicked)
                {
                    HandleClickMechanism();
                    InvokeClick();
                }
                else if (!m_IsClicked)
                {
                    ChangeTouchBasePosition(currentDistance);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!CheckIfInteractionIsValid(other))
            {
                return;
            }

            ActivateNormalHighlighting();
            SetTouchBasePositionToDefault();
            m_IsClicked = false;
        }

        private bool CheckIfInteractionIsValid(Collider other)
        {
            // The collider itself is not inspected; any collider counts while the button is
            // active.
            return m_IsActive;
        }

        private void ChangeTouchBasePosition(float distance)
        {
            if (m_TouchBaseTransform != null)
            {
                Vector3 localPosition = m_TouchBaseTransform.localPosition;
                // A zero z scale is replaced by a tiny value so the division below cannot divide
                // by zero.
                float lossyScale = m_TouchBaseTransform.lossyScale.z == 0 ? 1e-08f : m_TouchBaseTransform.lossyScale.z;
                // For example, with resting distance 0.02, current 0.015 and scale 1, newZValue is
                // 0.005. A collider farther than rest gives a value below the resting z, which is
                // clamped.
                float newZValue = -(distance - m_DistanceBottomToTouchBaseDefault) / lossyScale;
                if (newZValue < m_TouchBaseDefault)
                {
                    localPosition.z = m_TouchBaseDefault;
                }
                else
                {
                    localPosition.z = newZValue;
                }
                m_TouchBaseTransform.localPosition = localPosition;
            }
        }

        private float CalculateDistance(Transform other)
        {
            // plane on pressable base
            Plane plane = new Plane(-m_BottomTransform.forward, m_BottomTransform.position);

            // distance from ClosestPointHandIndexTip to plane, some area of fingertip clips
            // so we have to account for positive value
            float dist = plane.GetDistanceToPoint(other.position) - INDEX_FINGER_TRIGGER_RADIUS;

            // if distance value is negative we set distance to 0
            if (dist < 0)
            {
                dist = 0.0f;
            }

            // distance from plane or 0 if distance is negative
            return dist;
        }

        private void HandleClickMechanism()
        {
            // set lock and ignore lat values in the following update, for next push interaction
            m_IsClicked = true;
            // A distance of 0 moves the touch base to its fully pressed position, the resting
            // distance divided by scale.
            ChangeTouchBasePosition(0);
        }

        private void InvokeClick()
        {
            m_Clicked?.Invoke();
            m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Clicked);
            // A click restarts the one-second timer, so repeated clicks keep the Clicked colour
            // longer.
            if (m_SetColorCoroutine != null)
            {
                StopCoroutine(m_SetColorCoroutine);
            }
            m_SetColorCoroutine = StartCoroutine(SetNormalHighlightingAfterSeconds(1.0f));
        }

        private void ActivateHoverHighlighting()
        {
            // Pushed is sent once per hover, not on every stay frame.
            if (m_IsHighlightActive)
            {
                return;
            }
            m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Pushed);
            m_IsHighlightActive = true;
        }

        private void ActivateNormalHighlighting()
        {
            if (!m_IsHighlightActive)
            {
                return;
            }
            // While the post-click timer is pending, Normal is held back; the coroutine clears its
            // handle and calls this again.
            if (m_SetColorCoroutine != null)
            {
                return;
            }
            m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Normal);
            m_IsHighlightActive = false;
        }

        private void SetTouchBasePositionToDefault()
        {
            if (m_TouchBaseTransform != null)
            {
                Vector3 localPosition = m_TouchBaseTransform.localPosition;
                localPosition.z = m_TouchBaseDefault;
                m_TouchBaseTransform.localPosition = localPosition;
            }
        }

        IEnumerator SetNormalHighlightingAfterSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // The handle is cleared first, so the guard in ActivateNormalHighlighting lets the
            // call through.
            m_SetColorCoroutine = null;
            ActivateNormalHighlighting();
        }
    }
}
