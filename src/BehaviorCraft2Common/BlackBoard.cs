using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// The blackboard is used for "transferring information". In this case - transfer values between the environment and 
    /// the behavior tree. 
    /// </summary>
    public class BlackBoard
    {
        // Blackboards for values. Note that this implementation are a bit "crude", but it works.
        private static Dictionary<string, Dictionary<string, object>> blackBoard = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Create a new BlackBard.
        /// 
        /// A problem was that once a bt was created with a blackboard, and then recreated again with the same name,
        /// this would crash, EF. "Illegal adding of key". Hence private for now.
        /// Another way is the key is needed afterwards for fetching values.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string NewBehaviorTreeBlackBoard(string name)
        {
            try
            {
                // Dictionary.Add throws on a duplicate name, so a board must be removed with
                // EraseBlackBoard before the same name is used again.
                blackBoard.Add(name, new Dictionary<string, object>());
            }
            catch(Exception err)
            {
                // Only the original message is kept in the text; the inner exception and its type
                // are not passed on.
                throw new Exception("Error occured when creating new blackboard. Have you remembered to Close old behavior trees?\n\n" + err.Message);
            }
            return name;
        }

        /// <summary>
        /// Get all keys on a specific blackboard
        /// </summary>
        /// <param name="blackBoardName"></param>
        /// <returns></returns>
        public static List<string> GetBlackBoardKeys(string blackBoardName)
        {
            // ToList copies the keys, so later writes to the board do not change the returned
            // list.
            return blackBoard[blackBoardName].Keys.ToList<string>();
        }

        /// <summary>
        /// Get the names of the blackboards in the system.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static List<string> GetBlackBoards()
        {
            return blackBoard.Keys.ToList<string>();
        }

        /// <summary>
        /// Method to write a value on the blackboard with a key that in this case is used as a string - also a "crude" way of doing things.
        /// </summary>
        /// <param name="blackboardname"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        public static void WriteValueOnBlackBoard(string blackboardname, string valueName, object value)
        {
            // Overwrites an existing value or adds a new key. A board name that was never created
            // throws KeyNotFoundException.
            if (blackBoard[blackboardname].ContainsKey(valueName))
                blackBoard[blackboardname][valueName] = value;
            else
                blackBoard[blackboardname].Add(valueName, value);
        }

        /// <summary>
        /// Value getter. Takes a name of the blackboard name and the value name and returns the value matching, if possible. This is defined by the user.
        /// </summary>
        /// <param name="blackBoardName"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static T GetValueFromBlackBoard<T>(string blackBoardName, string valueName)
        {
            T val = default(T);

            try
            {
                var value = blackBoard[blackBoardName][valueName];
                // A stored null, or a value of another type, gives default(T) instead of an error;
                // only a missing board or value name throws.
                if (value is T)
                    val = (T)value;

            }
            catch
            {
                // A missing board and a missing value name both end up here with the same message.
                throw new Exception("Error occured when attempting to read value: " + valueName + " from blackboard "
                    + blackBoardName + ". Please check blackboard and valuename");
            }
            return val;
        }

        /// <summary>
        /// Removes a value from the blackboard. be aware of null pointers.
        /// </summary>
        /// <param name="blackBoardName"></param>
        /// <param name="valueName"></param>
        public static void EraseValueFromBlackBoard(string blackBoardName, string valueName)
        {
            try
            {
                // Removing a value name that is not present just returns false; only a missing
                // board throws.
                blackBoard[blackBoardName].Remove(valueName);
            }
            catch
            {
                throw new Exception("Could not remove value");
            }

        }

        /// <summary>
        /// Removes a set of values from the blackboard bound to a specific behavior tree. Usefull when one behavior tree is closed, but your game still exists.
        /// </summary>
        /// <param name="blackBoardName"></param>
        public static void EraseBlackBoard(string blackBoardName)
        {
            try
            {
                // Removing an unknown board name does nothing. A null name throws
                // ArgumentNullException, which is turned into this message.
                blackBoard.Remove(blackBoardName);
            }
            catch
            {
                throw new Exception("Could not remove blackboard");
            }
        }

    }
}
