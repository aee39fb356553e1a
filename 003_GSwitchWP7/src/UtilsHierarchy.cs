// Utils' debug dump of a node tree (called by Utils.dumpHierarchy).

public partial class Utils
{
	// Logs the node and its children, one line each, indented by depth; returns the number of nodes.
	static int internaldumpHierarchy(CCNode node)
	{
		return internaldumpHierarchy(node, 0);
	}

	static int internaldumpHierarchy(CCNode node, int depth)
	{
		// A null node counts as zero nodes.
		if (node == null)
		{
			return 0;
		}
		// Indents two spaces per depth level.
		NSObject.NSLog(new string(' ', depth * 2) + node.GetType().Name + " tag " + node.tag + " pos " + node.position.x + "," + node.position.y + (node.visible ? "" : " (hidden)"));
		int count = 1;
		if (node.children != null)
		{
			foreach (CCNode child in node.children)
			{
				// The count includes every descendant, not only direct children.
				count += internaldumpHierarchy(child, depth + 1);
			}
		}
		return count;
	}
}
