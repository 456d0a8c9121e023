using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace BehaviorCraft2Common.Utils
{
    /// <summary>
    /// BehaviorTreeLoader class.
    /// 
    /// This class loads the behavior trees from the settings (.bth) file and maps it to the specific nodes.
    /// 
    /// </summary>
    public partial class BehaviorTreeLoader
    {
        // NodeInstantiator is basically the "core" of the system. This is defined by the user. :)
        private NodeInstantiator instantiator;

        // Document containing the bth.
        private XmlDocument btx = new XmlDocument();

        // Behaviors dictionary to contain the behavior tree by string keys.
        private Dictionary<string, XmlNode> behaviorTrees = new Dictionary<string, XmlNode>();

        /// <summary>
        /// Constructor. Takes a path for a BehaviourTree and the instantiator.
        /// 
        /// Input:
        /// btxPath: path in the form of string. This is the bth file.
        /// instantiator: NodeInstantiator. Is the object creator.
        /// </summary>
        /// <param name="btxPath"></param>
        public BehaviorTreeLoader(string btxPath, NodeInstantiator instantiator)
        {
            this.instantiator = instantiator;
            // Create the xml reader and load the document.
            XmlReaderSettings settings = new XmlReaderSettings();
            // Comments would otherwise show up as child nodes, and CreateNode treats every child
            // node as a tree node.
            settings.IgnoreComments = true;
            using (XmlReader xmlRead = XmlReader.Create(btxPath, settings))
            {
                // Throws on a missing file or malformed XML, so a constructed loader always holds
                // a fully read document.
                btx.Load(xmlRead);
            }

            // Next identify behavior trees in the document.
            IdentifyBehaviorTrees();
        }

        /// <summary>
        /// This method analyses the document and builts a dictionary of behavior trees based on the Name attribute.
        /// </summary>
        private void IdentifyBehaviorTrees()
        {
            // Get the root node.
            XmlNode root = btx.DocumentElement;

            // Go through all nodes in root, this will be behavior tree nodes.
            foreach (XmlNode node in root.ChildNodes)
            {
                // Each direct child of the root is one tree, keyed by its Name. An absent or empty
                // Name throws, and a repeated Name makes Dictionary.Add throw, so names must be
                // unique.
                string name = "";

                // Locate the attribute with name of the node named Name. Break loop when found.
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    // Only the attribute name is trimmed; the comparison is case-sensitive and the
                    // value is used as written.
                    if (attribute.Name.Trim() == "Name")
                    {
                        name = attribute.Value;
                        break;
                    }
                }

                // Throw exception if nothing found.
                if (name == "")
                    throw new Exception("No Name found for Behavior Tree");

                // Add the behavior tree and the name to the dictionary.
                behaviorTrees.Add(name, node);
            }
        }

        /// <summary>
        /// Method to get all avaialble trees. (So we don't have to count...)
        /// </summary>
        /// <returns></returns>
        public List<string> AvailableTrees()
        {
            // A copy of the keys, so changing the list does not affect the loader.
            return behaviorTrees.Keys.ToList<string>();
        }

        /// <summary>
        /// Method that creates and returns the behavior tree based on then string input.
        /// Throws exception if name not found.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BehaviorTree GetBehaviorTree(string name)
        {
            // Checked first so the message carries the missing name.
            if (!behaviorTrees.ContainsKey(name))
                throw new KeyNotFoundException("Name '" + name + "' not found");

            // Each call builds a fresh set of nodes, so two trees got by the same name share no
            // node state.
            return CreateBehaviorTree(behaviorTrees[name]);

        }

        /// <summary>
        /// This methods creates the nodes that exist in a behavior tree. The methods recursively looks for child nodes until it hits a node that is without child
        /// nodes. 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Node CreateNode(XmlNode node)
        {

            // Create the childnodes
            List<Node> childnodes = new List<Node>();
            // Children are built first, depth first and in document order. Any element without
            // children goes to the zero-child path, so a Sequence, Selector or Parallel written
            // empty is rejected there as not a valid node type.
            foreach (XmlNode childnode in node.ChildNodes)
            {
                childnodes.Add(CreateNode(childnode));
            }

            // Prepare for attributes.
            string type = "";
            // Stays empty when absent; zero-child nodes and Decorators then throw, while
            // multi-child nodes accept it.
            string nameIdentifier = "";
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // Look through the attributes and set values for the ones specified in the sample file.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                // Set type
                if (attribute.Name.Trim() == "Type")
                {
                    // Type is not trimmed, so it has to match the expected names exactly.
                    type = attribute.Value;
                }
                // Set name
                else if (attribute.Name.Trim() == "Name")
                {
                    nameIdentifier = attribute.Value;
                }
                // Ignore the X, Y, given by the behaviorcraft tool.
                else if (attribute.Name.Trim() == "X" || attribute.Name.Trim() == "Y")
                {
                    // Ignore these values.
                }
                else
                {
                    // Other values given will be added as parameters.
                    parameters.Add(attribute.Name.Trim(), attribute.Value.Trim());
                }
            }

            // Throws exception if no type identifier is found in the bth document. node attribute "Type" is empty.
            if (type == "")
                throw new Exception("No type identifier found");

            // This means that the node is a zero child node
            if (childnodes.Count == 0)
            {
                // Check if the nameIdentifier was found
                if(nameIdentifier != "")
                    return InstantiateZeroChildNode(type, nameIdentifier, parameters.ToList<KeyValuePair<string,string>>().ToArray());

                // If not, throw exception.
                throw new Exception("Missing identifier for zero child node");
            }

            // This means the node is a one child node. some of these nodes might require a nameIdentifier. Throw exepction if this is not the case, instantiate otherwise.
            if (childnodes.Count == 1 && type == "Decorator")
            {
                // A single child under any type other than Decorator falls through to the
                // multi-child path.
                if (nameIdentifier != "")
                    return InstantiateOneChildNode(type, nameIdentifier, childnodes[0], parameters.ToList<KeyValuePair<string, string>>().ToArray());

                throw new Exception("Missing identifier for one child node");
            }

            // Finally we have a multi child node, containing one or more children. This will only be handled by selectors, sequences and parallels in BC2
            return InstantiateMultiChildNode(type, nameIdentifier, childnodes, parameters.ToList<KeyValuePair<string, string>>().ToArray());


        }

        /// <summary>
        /// This method retreives the root node and creates the behavior tree, that the childnodes are defined with.
        /// Be aware that this particular method does not take in to account if for some reason the root element contains more than one child.
        /// If this is the case, an exception is thrown.
        /// </summary>
        /// <param name="tree"></param>
        /// <returns></returns>
        private BehaviorTree CreateBehaviorTree(XmlNode tree)
        {
            // More than one root node throws; the tree's Name was already read in
            // IdentifyBehaviorTrees.
            if (tree.ChildNodes.Count > 1)
                throw new Exception("Corrupt tree. Root has multiple children");

            // Get the root child.
            Node root = CreateNode(tree.ChildNodes[0]);

            return new BehaviorTree(root);
        }

        /// <summary>
        /// This methods instantiates the multi-kind-nodes.
        /// Sequences, Parallel and Selectors are located in this method.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="children"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public MultiChildNode InstantiateMultiChildNode(string nodeType, string nodeName, List<Node> children, params KeyValuePair<string, string>[] parameters)
        {
            // Returns the node Instantiated with the list of children.
            if (nodeType.Substring(1) == "Parallel")
            {
                // The first character is dropped before comparing, so any one-letter prefix plus
                // "Parallel" lands here, e.g. AParallel, SParallel or MParallel;
                // InstantiateParallelNode then checks the exact name.
                return InstantiateParallelNode(nodeType, nodeName, children, parameters);
            }
            else if (nodeType.Contains("Selector"))
            {
                // Any type containing "Selector" lands here; names InstantiateSelectorNode does
                // not know then throw.
                return InstantiateSelectorNode(nodeType, nodeName, children, parameters);
            }
            else if (nodeType == "Sequence")
            {
                return InstantiateSequenceNode(nodeType, nodeName, children, parameters);
            }

            // Types matching none of the checks above end here, including an Action or Condition
            // written with children.
            throw new Exception("No relevant nodetype specified");
        }

        /// <summary>
        /// Instantiates a selector node. Currently supports Selector, ProbabilitySelect and SequentialSelector.
        /// Has special requirements for the probability selector, that the value pair has the key probability, and a number with 
        /// decimal point # signifying the probability of each child node. 1 child node = 1 probability. they need to match.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="children"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private Selector InstantiateSelectorNode(string nodeType, string nodeName, 
            List<Node> children, params KeyValuePair<string, string>[] parameters)
        {
            // Both "Selector" and any type starting with "Sequential" build a SequentialSelector,
            // whose children are tried in order.
            if (nodeType.StartsWith("Sequential") || nodeType == "Selector")
            {
                return new SequentialSelector(children.ToArray());
            }
            else if (nodeType.StartsWith("ProbabilitySelector"))
            {
                // Left empty when no Probabilities parameter exists, so the count check below
                // throws for any node with children.
                string[] probabilities = new string[0];

                // Look through the parameters
                foreach(KeyValuePair<string,string> parameter in parameters)
                {
                    // Find key containing "Probabilities" and set the string array to the values.
                    if (parameter.Key == "Probabilities"){
                        // One value per child in document order, e.g. "0.25#0.75" gives 0.25 to
                        // the first child and 0.75 to the second.
                        probabilities = parameter.Value.Split('#');
                        break;
                    }
                           
                }

                // Check counts
                if (children.Count == probabilities.Length)
                {
                    // Create key value pair of doubles and nodes.
                    KeyValuePair<double, Node>[] nodePair = new KeyValuePair<double, Node>[children.Count];

                    // convert to double and invariant culture of probabilities.
                    for(int i = 0; i < nodePair.Length; i++)
                    {
                        // InvariantCulture makes '.' the decimal separator on every machine
                        // locale; text that is not a number throws FormatException.
                        nodePair[i] = new KeyValuePair<double, Node>(Convert.ToDouble(probabilities[i],
                            CultureInfo.InvariantCulture), children[i]);
                    }

                    // Create probability selector.
                    return new ProbabilitySelector(nodePair);
                }
                else 
                    throw new Exception("Number of children and number of probabilities do not match or no probabilities found");
            }
            else
                throw new Exception("No valid selector type defined");
        }

        /// <summary>
        /// Instantiates a parallel node. Currently supports AParallel, SParallel and MParallel.
        /// Has special requirements for the SParallel, that the value pair has the key MustSucceed, and a True or False
        /// separated by # for each child node. 1 child node = 1 value. they need to match.
        /// The MParallel requires the key MinSuccess, the minimum number of children that must succeed.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="children"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private Parallel InstantiateParallelNode(string nodeType, string nodeName,
            List<Node> children, params KeyValuePair<string, string>[] parameters)
        {
            // Exact names only; another one-letter prefix such as "XParallel" reaches this method
            // but throws below.
            if (nodeType == "AParallel")
            {
                return new AParallel(children.ToArray());
            }
            else if (nodeType == "SParallel")
            {
                string[] mustSucceed = new string[0];

                // Look through the parameters
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    // Find key containing "MustSucceed" and set the string array to the values.
                    if (parameter.Key == "MustSucceed")
                    {
                        // E.g. "True#False": the first child must succeed, the second may fail.
                        mustSucceed = parameter.Value.Split('#');
                        break;
                    }
                }

                // Check counts
                if (children.Count == mustSucceed.Length)
                {
                    // Create key value pair of nodes and bools.
                    KeyValuePair<Node, bool>[] nodePair = new KeyValuePair<Node, bool>[children.Count];

                    for (int i = 0; i < nodePair.Length; i++)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case; other
                        // text throws FormatException. Trim allows spaces around '#'.
                        nodePair[i] = new KeyValuePair<Node, bool>(children[i], Convert.ToBoolean(mustSucceed[i].Trim()));
                    }

                    // Create SParallel.
                    return new SParallel(nodePair);
                }
                else
                    throw new Exception("Number of children and number of MustSucceed values do not match or no MustSucceed values found");
            }
            else if (nodeType == "MParallel")
            {
                // Find the minimum number of children to succeed.
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    if (parameter.Key == "MinSuccess")
                    {
                        // The first MinSuccess parameter is used; its value must be an integer in
                        // invariant format, else Convert throws.
                        return new MParallel(Convert.ToInt32(parameter.Value, CultureInfo.InvariantCulture), children.ToArray());
                    }
                }
                throw new Exception("No MinSuccess found for MParallel");
            }
            else
                throw new Exception("No valid parallel type defined");
        }

        /// <summary>
        /// Returns a Sequence.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="children"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private Sequence InstantiateSequenceNode(string nodeType, string nodeName,
            List<Node> children, params KeyValuePair<string, string>[] parameters)
        {
            return new Sequence(children.ToArray());
        }

        /// <summary>
        /// This method instantiates a one child node. Only decorator is currently supported.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="child"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private OneChildNode InstantiateOneChildNode(string nodeType, string nodeName, Node child, params KeyValuePair<string, string>[] parameters)
        {
            if (nodeType == "Decorator")
            {
                return InstantiateDecoratorNode(nodeType, nodeName, child, parameters);
            }

            throw new Exception("No Valid One child nodetype was found.");
        }

        private Decorator InstantiateDecoratorNode(string nodeType, string nodeName, Node child, params KeyValuePair<string,string>[] parameters)
        {
            // Decorators, like actions and conditions, are built by the user-supplied
            // NodeInstantiator; this loader only passes the parsed type, name, child and
            // parameters.
            return instantiator.InstantiateDecoratorNode(nodeType, nodeName, child, parameters);     
        }

        /// <summary>
        /// Method for instantiating zero child nodes. Currently Action, Link and Condition.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private ZeroChildNode InstantiateZeroChildNode(string nodeType, string nodeName, params KeyValuePair<string,string>[] parameters)
        {
            // If the node type is action, instantiate an action node.
            if (nodeType == "Action")
            {
                return InstantiateActionNode(nodeType, nodeName, parameters);
            }
                // If the node type is Link instantiate a link node
            else if (nodeType == "Link")
            {
                // Link takes its tree name from the BehaviorTree parameter, not from Name; an
                // absent or empty value throws.
                string tree = "";
                // This node requires a specific parameter, and not just nodeName, so we find out if there are values in the param array that aren't null
                foreach(KeyValuePair<string,string> parameter in parameters)
                {
                    if (parameter.Key == "BehaviorTree")
                    {
                        tree = parameter.Value;
                        break;
                    }
                }
                if (tree != "")
                    return InstantiateLinkNode(nodeType, nodeName, tree, this);
                else
                    throw new Exception("No BehaviorTree name found");
            }
            else if(nodeType == "Condition")
            {
                return InstantiateConditionNode(nodeType, nodeName, parameters);
            }

            throw new Exception("Not a valid nodetype");
        }

        private Link InstantiateLinkNode(string nodeType, string nodeName, string tree, BehaviorTreeLoader loader)
        {
            if (nodeType == "Link")
            {
                // The loader is passed in with the tree name; whether that tree exists is not
                // checked here.
                return new Link(tree, loader);
            }
            throw new Exception("Wrong type given");
        }

        private Action InstantiateActionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            return instantiator.InstantiateActionNode(nodeType, nodeName, parameters);
        }

        private Condition InstantiateConditionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            return instantiator.InstantiateConditionNode(nodeType, nodeName, parameters);
        }
    }
}
