/*
 * Helpers for the panel model: stripping a fixed set of characters from a string, extracting the
 * parameter reference portion of an underscore-separated id, and comparing two datapoint maps.
 * GetDifferences sorts the group object ids of the current configuration by whether their
 * datapoint was removed, changed or kept. It then asks the device which changed and removed ids
 * still have group address connections, and it returns one message for each such id.
 */
using Knx.Ets.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixmebex.KnxPanel.Model
{
    public class Utils
    {
        /// <summary>
        /// Joins the runs of characters that are none of , : . ; # ' &lt; &gt; \ / * ? " |. Each
        /// match has only group 0, the whole run, so the runs are appended in order. Example:
        /// "a:b/c" becomes "abc". Null or empty input returns null, while input made only of
        /// removed characters returns "".
        /// </summary>
        public static string RemoveInvalidCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            string result = "";
            for (Match m = Regex.Match(input, @"[^,:.;#\'<>\\/*?""|]+", RegexOptions.IgnoreCase); m.Success; m = m.NextMatch())
            {
                result = m.Groups.Cast<object>().Aggregate(result, (current, matchItem) => current + matchItem);
            }

            return result;
        }

        /// <summary>
        /// Returns null for null or empty input, for a single part, or when no pattern matches. At
        /// each position, the MD- rule is tried before the P-/UP- rule, so the leftmost match wins.
        /// </summary>
        internal static string GetParameterRefUniquePart(string p)
        {
            if (string.IsNullOrEmpty(p))
            {
                return null;
            }

            string[] parts = p.Split('_');
            for (int index = 0; index < parts.Length - 1; index++)
            {
                //MD-P-3_UP-R-3_R-26 --> P-3_R-26
                if (parts[index].StartsWith("MD-"))
                {
                    // This branch needs the last two parts to be P- or UP- followed by R-. It then
                    // returns everything from the MD- part onward, for example "X_MD-1_P-3_R-26"
                    // gives "MD-1_P-3_R-26".
                    if (parts[parts.Length - 2].StartsWith("P-") || parts[parts.Length - 2].StartsWith("UP-"))
                    {
                        if (parts[parts.Length - 1].StartsWith("R-"))
                        {
                            StringBuilder parameterRefUniquePart = new StringBuilder();
                            for (int i = index; i < parts.Length - 1; i++)
                            {
                                parameterRefUniquePart.AppendFormat("{0}_", parts[i]);
                            }
                            parameterRefUniquePart.Append(parts[parts.Length - 1]);

                            return parameterRefUniquePart.ToString();
                        }
                    }
                }

                //P-3_R-26 --> P-3_R-26
                if (parts[index].StartsWith("P-") || parts[index].StartsWith("UP-"))
                {
                    // Returns only the P-/UP- part and the R- part that follows it, for example
                    // "X_P-3_R-26" gives "P-3_R-26".
                    if (parts[index + 1].StartsWith("R-"))
                    {
                        return string.Format("{0}_{1}", parts[index], parts[index + 1]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only items of the current map are examined, so ids found only in newObjectItems add
        /// nothing. Only Status and Command ids are collected; Feedback is not. The out list
        /// receives the ids of items that IsEqual reports as unchanged.
        /// </summary>
        internal static List<string> GetDifferences(
            Dictionary<uint, ObjectItem> currentObjectItems,
            Dictionary<uint, ObjectItem> newObjectItems,
            DeviceWrapper device,
            Logger logger,
            out List<uint> comObjectUnchanged)
        {
            List<string> differences = new List<string>();
            List<uint> changedComObjectsWithConnections = new List<uint>();
            List<uint> removedComObjectsWithConnections = new List<uint>();
            comObjectUnchanged = new List<uint>();

            foreach (KeyValuePair<uint, ObjectItem> current in currentObjectItems)
            {
                newObjectItems.TryGetValue(current.Key, out ObjectItem newObjectItem);
                // A Status or Command that is not a number from 0 to 65535 throws here. The catch
                // logs both items as JSON, and that item then adds to none of the lists.
                try
                {
                    if (newObjectItem == null)
                    {
                        logger?.InfoFormat(String.Format("Id {0} not used in new configuration", current.Key));

                        if (!string.IsNullOrEmpty(current.Value.Status))
                        {
                            removedComObjectsWithConnections.Add(Convert.ToUInt16(current.Value.Status));
                        }

                        if (!string.IsNullOrEmpty(current.Value.Command))
                        {
                            removedComObjectsWithConnections.Add(Convert.ToUInt16(current.Value.Command));
                        }

                    }
                    else if (current.Value.IsEqual(newObjectItem))
                    {
                        if (!string.IsNullOrEmpty(current.Value.Status))
                        {
                            comObjectUnchanged.Add(Convert.ToUInt16(current.Value.Status));
                        }

                        if (!string.IsNullOrEmpty(current.Value.Command))
                        {
                            comObjectUnchanged.Add(Convert.ToUInt16(current.Value.Command));
                        }

                        logger?.InfoFormat(String.Format("No differences for Id {0} in current and in new configuration", current.Key));
                    }
                    else
                    {
                        logger?.InfoFormat(String.Format("Differences for Id {0} in current {1} and in new configuration {2}", current.Key, current, newObjectItem));

                        if (!string.IsNullOrEmpty(current.Value.Status))
                        {
                            changedComObjectsWithConnections.Add(Convert.ToUInt16(current.Value.Status));
                        }

                        if (!string.IsNullOrEmpty(current.Value.Command))
                        {
                            changedComObjectsWithConnections.Add(Convert.ToUInt16(current.Value.Command));
                        }
                    }
                }

                catch (Exception ex)
                {
                    logger?.WarnFormat(String.Format("Id {0} got error {1}", current.Key, ex.Message));
                    string jsonStringCurrent = Newtonsoft.Json.JsonConvert.SerializeObject(current, Newtonsoft.Json.Formatting.Indented);
                    logger?.WarnFormat("Current item with Id {0} : {1}", current.Key, jsonStringCurrent);
                    string jsonStringNewItem = Newtonsoft.Json.JsonConvert.SerializeObject(newObjectItem, Newtonsoft.Json.Formatting.Indented);
                    logger?.WarnFormat("New item with Id {0} : {1}", current.Key, jsonStringNewItem);
                }
            }

            //check if changed comobject(s) are connected....
            foreach (uint changedCommObject in changedComObjectsWithConnections.OrderBy(d => d))
            {
                string grpAddress = string.Join(", ", device.GetConnectedGroupAddresses(changedCommObject));
                if (!string.IsNullOrEmpty(grpAddress))
                {
                    differences.Add(string.Format(Properties.Resources.Text_GroupObjectWithConnections_Change, changedCommObject, grpAddress));
                }
            }

            //check if removed comobject(s) are connected....
            foreach (uint removedComObject in removedComObjectsWithConnections.OrderBy(d => d))
            {
                string grpAddress = string.Join(", ", device.GetConnectedGroupAddresses(removedComObject));
                if (!string.IsNullOrEmpty(grpAddress))
                {
                    differences.Add(string.Format(Properties.Resources.Text_GroupObjectWithConnections_Delete, removedComObject, grpAddress));
                }
            }

            foreach(string message in differences)
            {
                logger?.Info(message);
            }

            return differences;
        }
    }
}
