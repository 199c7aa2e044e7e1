using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core
{
	public class ObjectIdentifierHierarchyGenerator : MonoBehaviour
	{
		public class HierarchyNode
		{
			public ObjectIdentifierData ObjectData { get; private set; }
			public List<HierarchyNode> Children { get; private set; }
			
			public HierarchyNode(ObjectIdentifierData objectData)
			{
				ObjectData = objectData;
				Children = new List<HierarchyNode>();
			}

			public void AddChild(HierarchyNode child)
			{
				Children.Add(child);
			}
		}
		
		private HierarchyNode rootNode;

		/// <summary>
		/// Rebuilds rootNode on every call. Objects with no exposed parent hang under a root whose
		/// ObjectData is null.
		/// </summary>
		public HierarchyNode GenerateHierarchy()
		{
			// Find all objects with ObjectIdentifierData in the scene
			var objectIdentifiers = FindObjectsOfType<ObjectIdentifierData>();
			var nodeMap = new Dictionary<ObjectIdentifierData, HierarchyNode>();

			// Create nodes for each object identifier data
			foreach (var objectId in objectIdentifiers)
			{
				nodeMap[objectId] = new HierarchyNode(objectId);
			}

			// Organize nodes into a hierarchy
			rootNode = new HierarchyNode(null); // Root node without specific object data
			// Each object scans every node for a parent, so cost grows with the square of the
			// object count.
			foreach (var objectId in objectIdentifiers)
			{
				var node = nodeMap[objectId];
				foreach (var exposedChild in objectId.GetExposedChildrenObjectIdentifiers())
				{
					// Exposed children that are not in the scene set are skipped.
					if (nodeMap.TryGetValue(exposedChild, out var childNode))
					{
						node.AddChild(childNode);
						// A child met before its parent was added to root
						rootNode.Children.Remove(childNode);
					}
				}

				// Add to root only if it has no exposed parents
				if (!nodeMap.Values.Any(n => n.Children.Contains(node)))
				{
					rootNode.AddChild(node);
				}
			}

			return rootNode;
		}

		public void PrintHierarchy()
		{
			// Builds only if no tree exists yet. Otherwise it prints the last tree built.
			if (rootNode == null)
			{
				GenerateHierarchy();
			}
			PrintNode(rootNode, 0);
		}

		private void PrintNode(HierarchyNode node, int depth)
		{
			// Uses two dashes per level: Root has none, its children get "--", and grandchildren
			// get "----".
			string indent = new string('-', depth * 2);
			if (node.ObjectData != null)
			{
				Debug.Log(indent + node.ObjectData.Name + " (GUID: " + node.ObjectData.GuidString + ")");
			}
			else
			{
				Debug.Log(indent + "Root");
			}

			foreach (var child in node.Children)
			{
				PrintNode(child, depth + 1);
			}
		}

		private void Start()
		{
			// PrintHierarchy reuses this tree, because rootNode is already set.
			GenerateHierarchy();
			PrintHierarchy();
		}
	}
}
