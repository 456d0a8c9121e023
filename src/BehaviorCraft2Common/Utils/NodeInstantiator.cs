using System;
using System.Collections.Generic;

namespace BehaviorCraft2Common.Utils
{
    /// <summary>
    /// The NodeInstantiator is the "core" of the behavior tree. This is the section where the user creates their own methods that handle actions.
    /// The NodeInstantiator must be inherited by the parent behavior tree project.
    /// </summary>
    public abstract class NodeInstantiator
    {
        /// <summary>
        /// Instantiate an action node.
        /// 
        /// Input:
        /// nodeType: the type of the node. This is identified in the configuration file. This is important if your NodeInstantiator contains more 
        /// than one action node.
        /// 
        /// nodeName: the name of the node. Can be used for extra stuff.
        /// 
        /// parameters: params KeyValuePairs. Contains important information needed to instantiate certain actionnodes. For instants, if you write a go() node
        /// you need to find the arguments given in the behavior configuration file (.bth). Note that all of these are strings. x and y coordinates are not sent, and will return exception.
        /// 
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract Action InstantiateActionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters);

        /// <summary>
        /// Same as the above.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract Condition InstantiateConditionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters);

        /// <summary>
        /// The child is passed in already built, so a decorator's subtree is created before the
        /// decorator itself. As with the other methods, the parameters arrive as string pairs that
        /// the implementation has to parse.
        /// </summary>
        public abstract Decorator InstantiateDecoratorNode(string nodeType, string nodeName, Node child,  params KeyValuePair<string, string>[] parameters);
    }
}
