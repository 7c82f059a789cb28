/*
 * Models a graph of points in which each node holds a position, an optional name and a one-way
 * array of linked nodes. The depth-first walks (findNode, findNodes, GetNodeList, collectLines)
 * record visited nodes in a scratch Node whose nodes array grows as they go, so cycles end and
 * each node is processed once per walk. findNode, findNodes and GetNodeList also share the static
 * walkCalls counter, which their public entry points reset and which caps a walk at 1000 calls.
 * GetPath looks for the path with the fewest nodes under its own static step cap. CollectAxis and
 * GetNodeTo pick a direct link by direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Node  {
    public Vector3 point;
    /// <summary>
    /// Links are outgoing only: a link from A to B does not make A reachable from B unless B lists
    /// A too. The array may be null or hold null entries.
    /// </summary>
    public Node[] nodes;
    public string name;

    public Node(Vector3 point, string name) {
        this.point = point;
        this.name = name;
    }

    public Node(Vector3 point) {
        this.point = point;
    }

    public Node(Vector3 point, Node[] nodes) {
        this.point = point;
        this.nodes = nodes;
    }

    /// <summary>
    /// Compares by reference, so a different Node at the same point counts as absent; null is never
    /// found.
    /// </summary>
    public bool hasNode(Node node) {
        if (node == null) return false;
        if (this.nodes != null)
            foreach (Node enode in this.nodes)
                if (enode == node)
                    return true;
        return false;
    }

    /// <summary>
    /// Matches by position with Unity's Vector3 ==, which treats nearly equal points as equal; null
    /// entries are skipped.
    /// </summary>
    public bool hasNode(Vector3 point) {
        if (this.nodes != null)
            foreach (Node node in this.nodes)
                if (node != null)
                    if (node.point == point)
                        return true;
        return false;
    }

    /// <summary>
    /// Calls made by the current findNode, findNodes or GetNodeList walk. The counter is shared by
    /// every Node and reset by their public entry points.
    /// </summary>
    static private float walkCalls = 0;

    /// <summary>
    /// When this node has no links yet, the given array itself becomes the link array, without
    /// filtering. Otherwise only entries not already linked by reference are appended, in one grown
    /// array. Entries are checked against the old links only, so a duplicate inside nodeList such
    /// as {b, b} is added twice, and null entries are appended too.
    /// </summary>
    public void addNodes(Node[] nodeList) {
        if (nodeList != null) {
            if (nodes == null) {
                nodes = nodeList;
                return;
            }

            ArrayList list = new ArrayList();
            for (int i = 0; i < nodeList.Length; i++) {
                if (!this.hasNode(nodeList[i])) list.Add(nodeList[i]);
            }
            if (list.Count > 0) {
                Node[] oldNodes = this.nodes;
                this.nodes = new Node[oldNodes.Length + list.Count];
                oldNodes.CopyTo(this.nodes, 0);
                for (int i = 0; i < list.Count; i++) {
                    this.nodes[oldNodes.Length + i] = (Node)list[i];
                }
            }
        }
    }

    public void addNode(Node node) {
        if (node != null) this.addNodes(new Node[] { node });
    }

    public Node findNode(Vector3 point) {
        // Resets the shared counter so the 1000-call cap applies to this walk alone.
        walkCalls = 0;
        return findNode(this, point);
    }

    /// <summary>
    /// Depth-first search returning the first node whose point equals the target. passedNodes is
    /// the visited set for the whole search and is shared across branches, so a node already
    /// entered through one branch is skipped through another.
    /// </summary>
    static private Node findNode(Node enterNode, Vector3 point, Node passedNodes) {
        walkCalls++;
        // Past 1000 calls the search logs and returns null, and callers read that as not found in
        // this branch. Every later call in the same search fails the same way.
        if (walkCalls > 1000) {
            Debug.LogError("Node: overcycling!");
            return null;
        }

        if (passedNodes != null) {
            foreach (Node enode in passedNodes.nodes)
                if (enode == enterNode)
                    return null;
            passedNodes.addNode(enterNode);
        } else {
            // The first call creates the visited holder at Vector3.zero; only its nodes array is
            // used.
            passedNodes = new Node(Vector3.zero, new Node[] { enterNode });
        }

        if (enterNode.point == point)
            return enterNode;

        // Children are searched in array order and the first match is returned, which need not be
        // the one with the fewest links away.
        if (enterNode.nodes != null)
            foreach (Node childNode in enterNode.nodes) {
                Node resultNode = findNode(childNode, point, passedNodes);
                if (resultNode != null) return resultNode;
            }

        return null;
    }

    static public Node findNode(Node enterNode, Vector3 point) {
        walkCalls = 0;
        return findNode(enterNode, point, null);
    }

    /// <summary>
    /// Returns line segments as point pairs, start then end, for every link of every node reachable
    /// from this one; null when this node has no links. No call cap applies.
    /// </summary>
    public Vector3[] collectLines() {
        return collectLines(this, null);
    }

    static private Vector3[] collectLines(Node node, Node passedNodes) {
        // A node without links adds no segments and is not marked visited.
        if (node == null || node.nodes == null)
            return null;

        // A visited node adds nothing, but its links are still drawn from each node that links to
        // it. If A links to B and C and B links back to A, the result is A,B, A,C, B,A, and C adds
        // nothing.
        if (passedNodes != null && passedNodes.hasNode(node))
            return null;

        if (passedNodes != null)
            passedNodes.addNode(node);
        else
            passedNodes = new Node(Vector3.zero, new Node[] { node });

        Vector3[] result = new Vector3[node.nodes.Length * 2];
        for (int i = 0; i < node.nodes.Length; i++) {
            result[i * 2] = node.point;
            result[i * 2 + 1] = node.nodes[i].point;
        }

        // Child segments are appended in link order after this node's own segments.
        ArrayList list = new ArrayList();
        for (int i = 0; i < node.nodes.Length; i++) {
            list.Add(collectLines(node.nodes[i], passedNodes));
        }

        if (list.Count > 0) {
            for (int i = 0; i < list.Count; i++) {
                Vector3[] childLines = (Vector3[])list[i];
                if (childLines != null) {
                    Vector3[] oldResult = result;
                    result = new Vector3[result.Length + childLines.Length];
                    oldResult.CopyTo(result, 0);
                    childLines.CopyTo(result, oldResult.Length);
                }
            }
        }

        return result;
    }

    public Node[] findNodes(Vector3 point) {
        return this.findNodes(point, 0f);
    }

    /// <summary>
    /// A precision of 0 asks for a Vector3 == match; otherwise any node within that distance
    /// matches.
    /// </summary>
    public Node[] findNodes(Vector3 point, float precision) {
        walkCalls = 0;
        return findNodes(this, point, null, precision);
    }

    static private bool isNearPoints(Vector3 p1, Vector3 p2, float maxDist) {
        // At zero distance, Unity's approximate == decides first. Otherwise the distance must be
        // at most maxDist: (0,0,0) and (0.3,0.4,0) are near at maxDist 0.5.
        if (maxDist == 0f && p1 == p2)
            return true;

        if ((p2 - p1).magnitude <= maxDist)
            return true;

        return false;
    }

    /// <summary>
    /// Collects matching nodes in link order. A matching node is returned alone and its links are
    /// not followed, so a match reachable only through another match is not found. null means no
    /// match in this branch.
    /// </summary>
    static private Node[] findNodes(Node enterNode, Vector3 point, Node passedNodes, float precision) {
        walkCalls++;
        if (walkCalls > 1000) {
            Debug.LogError("Node: overcycling!");
            return null;
        }

        if (passedNodes != null) {
            foreach (Node enode in passedNodes.nodes)
                if (enode == enterNode)
                    return null;
            passedNodes.addNode(enterNode);
        } else {
            passedNodes = new Node(Vector3.zero, new Node[] { enterNode });
        }

        if (isNearPoints(enterNode.point, point, precision))
            return new Node[1] { enterNode };

        Node[] resultNode = null;
        if (enterNode.nodes != null)
            foreach (Node childNode in enterNode.nodes) {
                var newArray = findNodes(childNode, point, passedNodes, precision);
                if (newArray != null) {
                    if (resultNode != null) {
                        var oldResult = resultNode;
                        resultNode = new Node[oldResult.Length + newArray.Length];
                        oldResult.CopyTo(resultNode, 0);
                        newArray.CopyTo(resultNode, oldResult.Length);
                    } else {
                        resultNode = newArray;
                    }
                }
            }

        return resultNode;
    }

    /// <summary>
    /// Exact-match form with precision 0.
    /// </summary>
    static private Node[] findNodes(Node enterNode, Vector3 point, Node passedNodes) {
        return findNodes(enterNode, point, passedNodes, 0);
    }

    static public Node[] findNodes(Node enterNode, Vector3 point) {
        walkCalls = 0;
        return findNodes(enterNode, point, null);
    }

    public Node[] getNodeList() {
        return GetNodeList(this);
    }

    /// <summary>
    /// Lists this node and every node reachable from it once each, in depth-first pre-order with
    /// the starting node first.
    /// </summary>
    static public Node[] GetNodeList(Node enterNode) {
        walkCalls = 0;
        return GetNodeList(enterNode, null);
    }

    static private Node[] GetNodeList(Node enterNode, Node passedNodes) {
        walkCalls++;
        if (walkCalls > 1000) {
            Debug.LogError("Node: overcycling!");
            return null;
        }

        if (passedNodes != null) {
            foreach (Node enode in passedNodes.nodes)
                if (enode == enterNode)
                    return null;
            passedNodes.addNode(enterNode);
        } else {
            passedNodes = new Node(Vector3.zero, new Node[] { enterNode });
        }

        Node[] resultNode = new Node[1] { enterNode };
        if (enterNode.nodes != null)
            foreach (Node childNode in enterNode.nodes) {
                var newArray = GetNodeList(childNode, passedNodes);
                if (newArray != null) {
                    if (resultNode != null) {
                        var oldResult = resultNode;
                        resultNode = new Node[oldResult.Length + newArray.Length];
                        oldResult.CopyTo(resultNode, 0);
                        newArray.CopyTo(resultNode, oldResult.Length);
                    } else {
                        resultNode = newArray;
                    }
                }
            }

        return resultNode;
    }

    public Node GetNearestNode(Vector3 pos) {
        return GetNearestNode(this, pos);
    }

    /// <summary>
    /// Measures the distance to every reachable node. The strict &lt; keeps the earliest node in
    /// GetNodeList order on ties, starting with the given node.
    /// </summary>
    static public Node GetNearestNode(Node nodes, Vector3 pos) {
        Node result = null;

        Node[] nodeList = nodes.getNodeList();
        float nearestDist = float.MaxValue;
        foreach (var node in nodeList) {
            float dist = (pos - node.point).magnitude;
            if (dist < nearestDist) {
                nearestDist = dist;
                result = node;
            }
        }

        return result;
    }

    public Vector3[] CollectAxis(Matrix4x4 matrix) {
        return CollectAxis(this, matrix);
    }

    /// <summary>
    /// For each direct link, gives the vector from this node to the linked node after both points
    /// are transformed by matrix, so index i matches nodes[i]. Returns null when there are no
    /// links.
    /// </summary>
    static public Vector3[] CollectAxis(Node node, Matrix4x4 matrix) {

        Vector3[] result = null;
        if (node != null && node.nodes != null && node.nodes.Length > 0) {
            result = new Vector3[node.nodes.Length];

            var nodePointWorld = node.point;
            nodePointWorld = matrix.MultiplyPoint(nodePointWorld);

            for (int i = 0; i < node.nodes.Length; i++) {
                var othePointWorld = node.nodes[i].point;
                othePointWorld = matrix.MultiplyPoint(othePointWorld);

                result[i] = othePointWorld - nodePointWorld;
            }
        }
        return result;
    }

    /// <summary>
    /// Picks the direct link whose axis carries the longest projection of dir, counting only axes
    /// within 90 degrees of dir. Returns null when there are no links or no axis gets a positive
    /// projection.
    /// </summary>
    public Node GetNodeTo(Vector3 dir, Matrix4x4 matrix) {
        Node result = null;
        Vector3[] axis = CollectAxis(matrix);
        float maxProgectionLen = 0;
        if (axis != null) {
            for (int i = 0; i < axis.Length; i++) {
                Vector3 currAxis = axis[i];
                Vector3 currVector = Vector3.Project(dir, currAxis.normalized);
                float currMagnitude = currVector.magnitude;
                // Project yields a vector along the axis line whichever way dir points. When that
                // vector points against the axis, the sum of the unit vectors is shorter than
                // their difference, so the link scores 0. For dir (1,0,0), axis (-1,0,0) projects
                // to (1,0,0): the sum is zero and the difference has length 2, so it scores 0.
                // Axis (2,0,0) scores 1.
                if ((currVector.normalized + currAxis.normalized).magnitude <
                    (currVector.normalized - currAxis.normalized).magnitude) currMagnitude = 0;
                if (currMagnitude > maxProgectionLen) {
                    maxProgectionLen = currMagnitude;
                    result = nodes[i];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Compares by reference; a null or empty list means absent.
    /// </summary>
    static private bool HasNode(Node node, List<Node> nodes) {
        if (nodes != null && nodes.Count > 0) {
            foreach (Node n in nodes) {
                if (node == n) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds node only when absent and returns the same list.
    /// </summary>
    static private List<Node> AddNode(Node node, List<Node> nodes) {
        if (!HasNode(node, nodes)) nodes.Add(node);
        return nodes;
    }

    /// <summary>
    /// Depth-first search for the path from nodeFrom to nodeTo with the fewest nodes, both ends
    /// included. Each branch copies the visited list, so a node excluded on one path can still
    /// appear on another.
    /// </summary>
    static private List<Node> GetPath(Node nodeFrom, Node nodeTo, List<Node> doneList) {
        var subDoneList = new List<Node>();
        subDoneList.AddRange(doneList);
        AddNode(nodeFrom, subDoneList);
        List<Node> result = new List<Node> { nodeFrom };
        if (nodeFrom != nodeTo) {
            // pathSteps is shared by the whole search. After 1000 expansions every further branch
            // returns null, so the result can only come from branches explored before the cap.
            if (pathSteps > 1000) {
                Debug.Log("OVERFLOW!");
                return null;
            }
            if (nodeFrom.nodes != null) {
                pathSteps++;
                List<Node> min = null;
                foreach (Node n in nodeFrom.nodes) {
                    if (!HasNode(n, subDoneList)) {
                        List<Node> way = GetPath(n, nodeTo, subDoneList);
                        if (way != null) {
                            // Keeps the shortest sub-path, and on a tie the earlier link wins.
                            // With links A→B→D, A→C→D and A→D, the result is [A, D].
                            if (min == null || min.Count > way.Count) {
                                min = way;
                            }
                        }
                    }
                }

                // No link reached nodeTo without revisiting this path, so the branch fails.
                if (min == null)
                    return null;

                result.AddRange(min);
            } else {
                // A node other than the target with no links is a dead end.
                return null;
            }
        }
        return result;
    }

    static private int pathSteps;
    /// <summary>
    /// Returns [nodeFrom] when both ends are the same node, and null when nodeTo is not found
    /// within the step cap.
    /// </summary>
    static public List<Node> GetPath(Node nodeFrom, Node nodeTo) {
        List<Node> doneList = new List<Node>();
        doneList.Add(nodeFrom);
        pathSteps = 0;
        return GetPath(nodeFrom, nodeTo, doneList);
    }

    /// <summary>
    /// Lists linked nodes by name, writing NULL for null entries and none when there is no link
    /// array.
    /// </summary>
    public override string ToString()
    {
        string sNodes = "none";
        if (nodes != null)
        {
            sNodes = "{";
            for (int ni = 0; ni < nodes.Length; ni++)
            {
                if (nodes[ni] != null)
                {
                    sNodes += nodes[ni].name + " ";
                }
                else
                {
                    sNodes += "NULL ";
                }
            }
            sNodes += "}";
        }
        return "[name=" + name + ", point=" + point.ToString() + ", nodes=" + sNodes + "]";
    }
}
