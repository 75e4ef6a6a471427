/*
 * Loads a panel's datapoints from a zlib-compressed JSON blob and joins each datapoint with the
 * element that owns its id. Retrieve first maps every function id to an ObjectElement from the
 * "elements" list. Thermo-logic elements also contribute ids taken from their "thermo" entry.
 * Retrieve then reads the "items" list and copies the matching element's id, class and function
 * key into each ObjectItem. IsEqual compares two such items so that callers can tell whether a
 * datapoint changed between two configurations.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Knx.Ets.Sdk;
using System;
using System.Collections.Generic;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// One datapoint. Its fields hold the raw JSON strings, and ElementId, Class and FunctionKey
    /// stay null when no element owns the id.
    /// </summary>
    public class ObjectItem
    {
        public string Id { get; set; }
        public string Feedback { get; set; }
        public string Status { get; set; }
        public string Command { get; set; }
        public string Type { get; set; }
        public string TypeFormat { get; set; }
        public string Name { get; set; }
        public string Class { get; set; }
        public string FunctionKey { get; set; }
        public string ElementId { get; set; }


        /// <summary>
        /// Lists every field on one line for log output. Null fields show as empty text.
        /// </summary>
        public override string ToString()
        {
            return "Id = " + Id
                + ", Name = " + Name
                + ", Feedback = " + Feedback
                + ", Status = " + Status
                + ", Command = " + Command
                + ", Type = " + Type
                + ", TypeFormat = " + TypeFormat
                + ", ElementId = " + ElementId
                + ", Class = " + Class
                + ", FunctionKey = " + FunctionKey;
        }

        /// <summary>
        /// Compares Id and then the other fields with case-sensitive ordinal string equality. Null
        /// and empty count as the same, and Name is not compared. Example: two items with Id "5"
        /// and Command "7" that differ only in Name are equal, but Command "7" against "07" is not.
        /// </summary>
        public bool IsEqual(ObjectItem other)
        {
            if(other == null)
            {
                return false;
            }

            // An item without an Id is never equal to anything, not even to itself.
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }

            if (!Id.Equals(other.Id))
            {
                return false;
            }

            // The same rule holds for each field below: if this side is null or empty, the other
            // must be null or empty too; otherwise both must match exactly.
            if (string.IsNullOrEmpty(Feedback))
            {
                if (!string.IsNullOrEmpty(other.Feedback))
                {
                    return false;
                }
            }
            else if (!Feedback.Equals(other.Feedback))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Status))
            {
                if (!string.IsNullOrEmpty(other.Status))
                {
                    return false;
                }
            }
            else if (!Status.Equals(other.Status))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Command))
            {
                if (!string.IsNullOrEmpty(other.Command))
                {
                    return false;
                }
            }
            else if (!Command.Equals(other.Command))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Type))
            {
                if (!string.IsNullOrEmpty(other.Type))
                {
                    return false;
                }
            }
            else if (!Type.Equals(other.Type))
            {
                return false;
            }

            if (string.IsNullOrEmpty(TypeFormat))
            {
                if (!string.IsNullOrEmpty(other.TypeFormat))
                {
                    return false;
                }
            }
            else if (!TypeFormat.Equals(other.TypeFormat))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ElementId))
            {
                if (!string.IsNullOrEmpty(other.ElementId))
                {
                    return false;
                }
            }
            else if (!ElementId.Equals(other.ElementId))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Class))
            {
                if (!string.IsNullOrEmpty(other.Class))
                {
                    return false;
                }

            }
            else if (!Class.Equals(other.Class))
            {
                return false;
            }

            if (string.IsNullOrEmpty(FunctionKey))
            {
                if (!string.IsNullOrEmpty(other.FunctionKey))
                {
                    return false;
                }
            }
            else if (!FunctionKey.Equals(other.FunctionKey))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Element-side data for one function id. Retrieve stores it by id and copies it into the
    /// matching ObjectItem.
    /// </summary>
    public class ObjectElement
    {
        public string Id { get; set; }
        public string Class { get; set; }
        public string FunctionKey { get; set; }
        public string ElementId { get; set; }
    }

    public class ObjectItems
    {
        /// <summary>
        /// Returns an empty map for null or empty input, or when decompression yields nothing.
        /// Decompression runs outside the try, so its errors are not rewrapped. Every JSON or
        /// conversion error inside the try is logged and rethrown as a generic invalid-format
        /// exception.
        /// </summary>
        public static Dictionary<uint, ObjectItem> Retrieve(byte[] dbParameterBytes, Logger logger)
        {
            Dictionary<uint, ObjectItem> items = new Dictionary<uint, ObjectItem>();
            Dictionary<uint, ObjectElement> functions = new Dictionary<uint, ObjectElement>();

            if ((dbParameterBytes == null) || (dbParameterBytes.Length == 0))
            {
                return items;
            }

            byte[] uncompressedJsonBytes = FkpFile.ZlibUncompress(dbParameterBytes);
            if (uncompressedJsonBytes.Length == 0)
            {
                return items;
            }
            else
            {
                try
                {
                    using (System.IO.MemoryStream uncompressed = new System.IO.MemoryStream(uncompressedJsonBytes))
                    {
                        uncompressed.Position = 0;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(uncompressed))
                        {
                            string jsonString = sr.ReadToEnd();

                            JObject jobject = JObject.Parse(jsonString);
                            // retrieve all function items of the panel
                            //loop over elements
                            foreach (var element in (jobject["elements"]["objects_list"] as JObject).AsJEnumerable())
                            {
                                List<JObject> functionMaps = new List<JObject>();
                                string elementId = ((JProperty)element).Name;
                                string elementClass = (string)element.First["@class"];
                                JObject functionMap = (JObject)element.First["function_map"];
                                functionMaps.Add(functionMap);

                                JObject extension = new JObject();
                                // For thermo logic, the element's thermo_id selects an entry in
                                // the "thermo" objects_list. Its "idactual" value and each
                                // property of its "items" go into an extra map, so those ids also
                                // resolve to this element.
                                if (elementClass == "psoe_thermo_logic")
                                {
                                    string thermoId = (string)element.First["thermo_id"];
                                    if (!string.IsNullOrEmpty(thermoId))
                                    {
                                        JObject thermoElement = (jobject["thermo"]["objects_list"] as JObject).Value<JObject>(thermoId)["thermo"] as JObject;
                                        string value = "idactual";
                                        string functionMapIdActual = thermoElement.Value<string>(value);

                                        if (!string.IsNullOrEmpty(functionMapIdActual))
                                        {
                                            extension.Add(value, functionMapIdActual);
                                        }

                                        // loop over functions
                                        foreach (var thermo in thermoElement.Value<JObject>("items").AsJEnumerable())
                                        {
                                            value = ((JProperty)thermo).Name;
                                            functionMapIdActual = (string)((JProperty)thermo).Value;

                                            if (!string.IsNullOrEmpty(functionMapIdActual))
                                            {
                                                extension.Add(value, functionMapIdActual);
                                            }
                                        }
                                    }
                                }

                                // Added even when empty; an empty map contributes no ids.
                                functionMaps.Add(extension);

                                //loop over functionmaps (uses internal function map)
                                foreach (var functionMapItems in functionMaps)
                                {
                                    // loop over functions
                                    foreach (var function in functionMapItems.AsJEnumerable())
                                    {
                                        var functionKey = ((JProperty)function).Name;
                                        string functionId = (string)((JProperty)function).Value;
                       
                                        // Ids must parse as 0 to 65535, or Convert throws. A
                                        // repeated id across all elements, extensions included, is
                                        // fatal. The message always shows the element's own
                                        // function_map, even when the repeat came from the
                                        // extension.
                                        if (functions.ContainsKey(Convert.ToUInt16(functionId)))
                                        {
                                            string message = String.Format("Double Key: {0} in FunctionMap {1}", functionId, functionMap);
                                            logger?.Error(message);
                                            throw new Exception(message);
                                        }

                                        functions.Add(Convert.ToUInt16(functionId), new ObjectElement { ElementId = elementId, Class = elementClass, FunctionKey = functionKey, Id = functionId });
                                    }
                                }
                            }

                            // retrieve all function items used by the features of the panel
                            // loop over datapoints
                            foreach (var item in ((JObject)jobject["items"]["objects_list"]).AsJEnumerable())
                            {
                                var id = ((JProperty)item).Name;
                                string feedback = (string)item.First["feedback"];
                                string status = (string)item.First["status"];
                                string command = (string)item.First["command"];
                                string name = (string)item.First["name"];
                                string type = (string)item.First["type"];
                                string typeformat = (string)item.First["typeformat"];

                                // When no element owns the id, value stays null and the three
                                // element fields below become null.
                                functions.TryGetValue(Convert.ToUInt16(id), out ObjectElement value);

                                // Ids are compared after conversion, so keys such as "1" and "01"
                                // collide here. Add then throws, which ends in the invalid-format
                                // exception.
                                items.Add(Convert.ToUInt16(id), new ObjectItem
                                {
                                    Id = id
                                    ,Command = command
                                    ,Feedback = feedback
                                    ,Status = status
                                    ,Name = name
                                    ,Type = type
                                    ,TypeFormat = typeformat
                                    ,ElementId = value?.ElementId
                                    ,Class = value?.Class
                                    ,FunctionKey = value?.FunctionKey
                            });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger?.ErrorFormat("Error parsing packed json file: {0}", ex);
                    throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
                }
            }

            return items;
        }
    }
}
