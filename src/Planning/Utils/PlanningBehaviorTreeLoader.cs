/*
 * Reads a planning XML file into goals, their decompositions and a library of components, and
 * builds shared planning objects from them. The constructor loads the file and immediately runs
 * Process. Process requires both a Goals and a Library element under the root, and it handles the
 * goals before the library, so effect entries can point at precondition entries that goals already
 * created. Precondition entries, preconditions, effect entries and effects are each cached by key,
 * so a repeated key returns the first object built. Library, Goals and GetGoalByName read the
 * results afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BehaviorCraft2.Planning.Utils
{
    public class PlanningBehaviorTreeLoader
    {
        XmlDocument btx = new XmlDocument();
        PlanningInstantiator pi;

        /// <summary>
        /// Keyed by entry name and boolean value. Name="X" with Value="True" and with Value="False"
        /// are two separate entries, and each is built once and shared.
        /// </summary>
        Dictionary<KeyValuePair<string, bool>, PreconditionEntry> preconditionEntries = new Dictionary<KeyValuePair<string,bool>,PreconditionEntry>();
        Dictionary<string, Precondition> preconditions = new Dictionary<string,Precondition>();

        Dictionary<KeyValuePair<string, bool>, EffectEntry> effectEntries = new Dictionary<KeyValuePair<string, bool>, EffectEntry>();
        Dictionary<string, Effect> effects = new Dictionary<string, Effect>();


        Dictionary<string, Goal> goals = new Dictionary<string, Goal>();
        Dictionary<string, LibraryEntry> libraryEntries = new Dictionary<string, LibraryEntry>();

        public PlanningBehaviorTreeLoader(string pxPath, PlanningInstantiator pi)
        {
            this.pi = pi;

            XmlReaderSettings settings = new XmlReaderSettings();
            // Without this setting, comment nodes would appear among ChildNodes. They would count
            // toward the decomposition test in ProcessGoals and be fed to the attribute loops as
            // if they were elements.
            settings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(pxPath,settings))
            {
                btx.Load(reader);
            }
            Process();
        }

        private void Process()
        {
            // Double-check to see if what we got contains Goals and Library
            XmlNode goalsNode = null;
            XmlNode libraryNode =  null;

            XmlNode cNode = btx.DocumentElement;
            
            // Only direct children of the document element are examined. If an element name
            // appears twice, the later element wins.
            foreach(XmlNode xml in cNode.ChildNodes)
            {
               if(xml.Name == "Goals")
               {
                   goalsNode = xml;
               }
               else if(xml.Name == "Library")
               {
                   libraryNode = xml;
               }
               else
               {
                   // Ignore the xmlnode, there might be data that is not relevant for the
                   // parser such as information containing to method parameters, descriptions, visualization, ect.
                   // we do not really know. Anyway we cannot do a thing about what we do not know
               }
            }

            if (goalsNode != null && libraryNode != null)
            {
                ProcessGoals(goalsNode);
                ProcessLibrary(libraryNode);
            }
            else
            {
                // When both elements are missing, the Goals message is the one reported.
                if (goalsNode == null)
                {
                    throw new Exception("No Goals were found in provided xml file");     
                }
                else if (libraryNode == null)
                {
                    throw new Exception("No library was found in provided xml file");
                }
                else
                {
                    throw new Exception("No goals or library were found in provided xml file");
                }
            }
        }

        private void ProcessGoals(XmlNode goalsXML)
        {
            List<XmlNode> queue = new List<XmlNode>();

            // Insert the goal without the decompositions and store the XML, then we can process the decompositions
            // later, since they depend on goals existing.
            foreach (XmlNode xml in goalsXML.ChildNodes)
            {
                queue.Add(xml);
            }

            // Orders the goal elements by how many children they have, in ascending order, before
            // either pass runs.
            queue.Sort((a, b) => a.ChildNodes.Count.CompareTo(b.ChildNodes.Count));

            // The first pass registers every goal with its precondition. This lets decompositions
            // in the second pass refer to any goal by name, wherever it sits in the file.
            foreach(XmlNode xml in queue)
            {
                InsertGoal(xml);
            }

            foreach (XmlNode xml in queue)
            {
                // A goal element with more than one child is taken to carry a Decompositions
                // element beside its Precondition.
                if (xml.ChildNodes.Count > 1)
                {
                    // Decomposition time
                    GenerateDecomposition(xml);
                }
            }
        }

        private void ProcessLibrary(XmlNode libraryXML)
        {
            foreach (XmlNode xml in libraryXML.ChildNodes)
            {
                String entryName = "";
                String component = "";
                // Entries without a Precondition or Effect child keep these empty defaults, so
                // Cost reads the Count of an empty effect.
                Precondition precondition = new Precondition(new PreconditionEntry[] { } );
                Effect effect = new Effect(new EffectEntry[] { });

                // find name of libraryentry
                foreach (XmlAttribute attribute in xml.Attributes)
                {
                    if(attribute.Name == "Name")
                    {
                        entryName = attribute.Value;
                    }
                    if (attribute.Name == "Component")
                    {
                        component = attribute.Value;
                    }
                }

                if (entryName == "" || component == "")
                {
                    throw new Exception("Name or component not found. Name="+entryName+", Component="+component);
                }

                // find precondition and effect
                XmlNode pxml = null;
                XmlNode exml = null;
                // If there are several Precondition or Effect children, the last one found is
                // used.
                foreach (XmlNode x in xml.ChildNodes)
                {
                    if (x.Name == "Effect")
                    {
                        exml = x;
                    }
                    if (x.Name == "Precondition")
                    {
                        pxml = x;
                    }
                }

                // The precondition is parsed before the effect, whatever their order in the XML.
                // This lets an effect entry refer to a precondition entry defined by this same
                // library entry.
                if (pxml != null)
                {
                    precondition = InsertPrecondition(pxml);
                }

                if (exml != null)
                {
                    effect = InsertEffect(exml);
                }

                // Dictionary.Add throws on a second library entry with the same Name.
                libraryEntries.Add(entryName, new LibraryEntry(precondition, component, effect));
            }
        }
        

        private PreconditionEntry InsertPreconditionEntry(XmlNode xml)
        {
            String name = "";
            String checker = "";

            String val = "";
            bool valBool = true;

            foreach (XmlAttribute attr in xml.Attributes)
            {
                if (attr.Name == "Name")
                {
                    name = attr.Value;
                }
                if (attr.Name == "Checker")
                {
                    checker = attr.Value;
                }
                if (attr.Name == "Value")
                {
                    val = attr.Value;
                }
            }

            // All three attributes are required. Only the exact text "False" gives false; "false",
            // "True" or anything else gives true.
            if (name == "" || checker == "" || val == "")
            {
                throw new Exception("One of the parameteres were not found. Name="+name+", Checker="+checker+", Value="+val);
            }
            else if (val == "False")
            {
                valBool = false;
            }

            // A cached entry is returned as it is. A later element with the same name and value
            // but a different Checker keeps the first checker.
            if (preconditionEntries.ContainsKey(new KeyValuePair<string, bool>(name, valBool)))
            {
                return preconditionEntries[new KeyValuePair<string, bool>(name, valBool)];
            }

            // The checker name is resolved through the instantiator only when an entry is first
            // created.
            PreconditionEntry pe = new PreconditionEntry(name, pi.CheckerMethod(checker), valBool);
            preconditionEntries.Add(new KeyValuePair<string, bool>(name, valBool), pe);
            return pe;
        }


        private Precondition InsertPrecondition(XmlNode xml)
        {
            String name = "";
            foreach (XmlAttribute attribute in xml.Attributes)
            {
                if (attribute.Name == "Name")
                {
                    name = attribute.Value;
                    break;
                }
            }
            if (name == "")
            {
                throw new Exception("No Name found for goal");
            }

            // Cached by Precondition name. A second element with the same name returns the first
            // result, and its children are never parsed.
            if (preconditions.ContainsKey(name))
            {
                return preconditions[name];
            }

            List<PreconditionEntry> pl = new List<PreconditionEntry>();
            // Each child becomes one entry. A Precondition with no children yields an empty
            // precondition.
            foreach (XmlNode xmlprecondition in xml.ChildNodes)
            {
                pl.Add(InsertPreconditionEntry(xmlprecondition));
            }

            Precondition precondition = new Precondition(pl);
            preconditions.Add(name, precondition);
            return precondition;
        }


        private void InsertGoal(XmlNode xml)
        {
            String name = "";
            double discount = 1d;

            foreach (XmlAttribute attribute in xml.Attributes)
            {
                if (attribute.Name == "Name")
                {
                    name = attribute.Value;
                }
                if (attribute.Name == "Discount")
                {
                    // Parsed with the invariant culture, so "0.9" reads as 0.9 under any machine
                    // locale. Without the attribute the discount is 1.
                    discount = Convert.ToDouble(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (name == "")
            {
                throw new Exception("No Name found for goal");
            }

            // A goal name seen before is skipped silently, and the first definition is kept.
            if (goals.ContainsKey(name))
            {
            }
            else
            {
                XmlNode precondition = null;
                // Only the first Precondition child is used, and one is required.
                foreach (XmlNode xmlprecondition in xml.ChildNodes)
                {
                    if (xmlprecondition.Name == "Precondition")
                    {
                        precondition = xmlprecondition;
                        break;
                    }
                }
                if (precondition == null)
                {
                    throw new Exception("No Preconditionfound");
                }

                Precondition cprecondition = InsertPrecondition(precondition);

                Goal cgoal = new Goal(name, discount, cprecondition);
                
                goals.Add(name, cgoal);
            }
        }


        private EffectEntry InsertEffectEntry(XmlNode xml)
        {
            String name = "";
            bool val = true;

            // Run throgh attributes, find out values I need
            foreach (XmlAttribute attribute in xml.Attributes)
            {
                if (attribute.Name == "Name")
                {
                    name = attribute.Value;
                }
                if (attribute.Name == "Value")
                {
                    // The value defaults to true; only "False" makes it false, the same rule
                    // InsertPreconditionEntry uses.
                    if (attribute.Value == "False")
                    {
                        val = false;
                    }
                }
            }

            // Child elements are registered as precondition entries first, which is how an effect
            // can introduce the entry it affects. Their results are needed only in the cache.
            foreach (XmlNode xmlprecondition in xml.ChildNodes)
            {
                InsertPreconditionEntry(xmlprecondition);
            }

            // The affected precondition entry must already exist under the same name and value,
            // from the goals, from earlier library entries or from the children above. Otherwise
            // this throws.
            if (name == "" || !preconditionEntries.ContainsKey(new KeyValuePair<string, bool>(name, val)))
            {
                throw new Exception("No Name found for EffectEntry");
            }

            if (effectEntries.ContainsKey(new KeyValuePair<string, bool>(name, val)))
            {
                return effectEntries[new KeyValuePair<string, bool>(name, val)];
            }
            else
            {
                // The effect entry's value is always the same value used to find its precondition
                // entry.
                EffectEntry cee = new EffectEntry(preconditionEntries[new KeyValuePair<string, bool>(name, val)], val);
                effectEntries.Add(new KeyValuePair<string, bool>(name, val), cee);
                return cee;
            }
        }

        private Effect InsertEffect(XmlNode xml)
        {
            String name = "";
            foreach (XmlAttribute attribute in xml.Attributes)
            {
                if (attribute.Name == "Name")
                {
                    name = attribute.Value;
                    break;
                }
            }
            if (name == "")
            {
                throw new Exception("No Name found for Effect");
            }

            // Effects are cached by name like preconditions. A repeated Effect name returns the
            // first effect and ignores the new children.
            if (effects.ContainsKey(name))
            {
                return effects[name];
            }

            List<EffectEntry> el = new List<EffectEntry>();
            foreach (XmlNode xmleffectentry in xml.ChildNodes)
            {
                el.Add(InsertEffectEntry(xmleffectentry));
            }

            Effect ceffect = new Effect(el);
            effects.Add(name, ceffect);
            return ceffect;
        }


        private void GenerateDecomposition(XmlNode xml)
        {
            // find the correct goal
            Goal g =  null;

            foreach (XmlAttribute attribute in xml.Attributes)
            {
                if (attribute.Name == "Name")
                {
                    // The first pass of ProcessGoals registered every goal name, so this lookup
                    // finds it. With duplicate goal names, the decompositions attach to the first
                    // definition.
                    g = goals[attribute.Value];
                    break;
                }
            }
            if (g == null)
            {
                throw new Exception("No goal by name found");
            }

            XmlNode decompositions = null;
            foreach (XmlNode child in xml.ChildNodes)
            {
                if (child.Name == "Decompositions")
                {
                    decompositions = child;
                    break;
                }
            }
            if (decompositions == null)
            {
                throw new Exception("No decompositions found though Goal has 2 child elements");
            }

            // Enumerating an XmlNode visits its child nodes. Each child of Decompositions is one
            // decomposition, and each of its children names one subgoal.
            foreach (XmlNode decomposition in decompositions)
            {
                List<Goal> subGoals = new List<Goal>();

                foreach (XmlNode subgoal in decomposition)
                {
                    // Subgoals have a name which refers to the goal
                    String subGoalName = "";

                    foreach (XmlAttribute d in subgoal.Attributes)
                    {
                        if (d.Name == "Name")
                        {
                            subGoalName = d.Value;
                            break;
                        }
                    }
                    if (subGoalName == "")
                    {
                        throw new Exception("No goalname found in goal element");
                    }
                    // Subgoals must be goals declared in the Goals element. A name that is missing
                    // throws rather than being created.
                    if (!goals.ContainsKey(subGoalName))
                    {
                        throw new Exception("Goal not found in dictionary");
                    }

                    subGoals.Add(goals[subGoalName]);
                }

                // Discount turned out to be great parameter to configure preferences for sub-goals
                // So for example, attack could use a decomposition with (BlockAttack, LowStrike, HadouKEN), with discount = 0.9
                // For an agent that likes low strikes could create another decomposition for attack with a slightly higher discount value
                // This way we can add certain preferences for the decompositions of a certain goal
                double discount = 1d;
                foreach (XmlAttribute d in decomposition.Attributes)
                {
                    if (d.Name == "Discount")
                    {
                        discount = Convert.ToDouble(d.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                // Each call adds one alternative for the goal, with its own discount, which
                // defaults to 1.
                g.AddDecomposition(subGoals, discount);
            }
        }

        public Library Library
        {
            get
            {
                // Builds a new Library from the current entries on every read, in the dictionary's
                // enumeration order.
                return new Library(this.libraryEntries.Values.ToArray());
            }
        }

        public List<Goal> Goals
        {
            get
            {
                // Returns a new list each time, so changing the list does not alter the loader's
                // dictionary.
                return this.goals.Values.ToList();
            }
        }

        public Goal GetGoalByName(string name)
        {
            // Returns null for an unknown name instead of throwing.
            if (goals.ContainsKey(name))
            {
                return goals[name];
            }
            return null;
        }
    }
}
