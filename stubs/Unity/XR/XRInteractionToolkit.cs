// Stand-in for the XR Interaction Toolkit (UnityEngine.XR.Interaction.Toolkit): the interactables as plain
// values, and the interaction manager with which the host grabs and lets go. Not the toolkit's code: a plain
// replacement written from the project's calls.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        public int value;

        public static implicit operator InteractionLayerMask(int value)
        {
            return new InteractionLayerMask { value = value };
        }
    }

    public interface IXRSelectInteractor
    {
    }

    public class XRInteractionManager : MonoBehaviour
    {
        public void SelectEnter(IXRSelectInteractor interactor, XRGrabInteractable interactable)
        {
            interactable.interactionManager = this;
            interactable.firstInteractorSelecting = interactor;
        }

        public void SelectExit(IXRSelectInteractor interactor, XRGrabInteractable interactable)
        {
            if (interactable.firstInteractorSelecting == interactor)
            {
                interactable.firstInteractorSelecting = null;
            }
        }
    }

    public class XRGrabInteractable : MonoBehaviour
    {
        public InteractionLayerMask interactionLayers { get; set; }
        public bool useDynamicAttach { get; set; }
        public bool matchAttachPosition { get; set; }
        public bool matchAttachRotation { get; set; }
        public bool snapToColliderVolume { get; set; }
        public bool reinitializeDynamicAttachEverySingleGrab { get; set; }
        public IXRSelectInteractor firstInteractorSelecting { get; internal set; }
        public XRInteractionManager interactionManager { get; internal set; }
    }

    public class TeleportationArea : MonoBehaviour
    {
        public InteractionLayerMask interactionLayers { get; set; }
    }
}
