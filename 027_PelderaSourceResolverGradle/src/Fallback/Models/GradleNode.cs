/*
 * Named tree node with a parent link and ordered children. AppendChildNode adds the child and
 * resets the child's parent to this node, whatever parent it was built with. The root's GetParent
 * returns null.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Gradle.Fallback.Models;

public sealed class GradleNode
{
    private GradleNode _parent;
    
    private List<GradleNode> _children;
    
    public GradleNode(string name, GradleNode parent = null)
    {
        Name = name;
        _parent = parent;
        _children = new List<GradleNode>();
    }

    public void AppendChildNode(GradleNode node)
    {
        _children ??= new List<GradleNode>();
        _children.Add(node);
        node._parent = this;
    }
    
    public GradleNode GetParent() => _parent;

    public IReadOnlyCollection<GradleNode> Children => _children.AsReadOnly();

    public string Name { get; }

    public override string ToString() => Name;
}
