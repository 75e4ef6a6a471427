/*
 * Turns a set of object items into communication-object descriptions keyed by object number, and
 * derives parameter values from those descriptions. Retrieve first decodes the zlib-compressed
 * function-text bytes once. It then builds up to two entries per item, one for the status object
 * and one for the command object, and both share the item's datapoint type and subtype.
 * GetParameterIdToValue maps each entry to two parameter ids: one holds the datapoint length in
 * bits, found through GetObjectLengthInBits, and the other holds the main datapoint type number.
 */
using Knx.Ets.Sdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;



namespace Ixmebex.KnxPanel.Model
{
    public class ComObjectsToRelease
    {

        /// <summary>
        /// A failing item is logged and the loop moves on, but any entry already added for that
        /// item stays. For example, if the status number parses and the command number does not,
        /// only the status entry is kept. An object number used twice across items makes Add throw,
        /// and the same catch handles it.
        /// </summary>
        public static Dictionary<uint, ComObjectInfo> Retrieve(
            Dictionary<uint, ObjectItem> idToObjectItems, 
            byte[] functionTextArray, 
            string languageIdentifier,
            List<uint> comObjectUnchanged,
            Logger logger, 
            CancellationToken cancel, 
            Action<int, string> progress)
        {

            // Decoded once before the loop so every item reuses the same lookup; an empty byte
            // array yields an empty FunctionTextInfo rather than null.
            FunctionTextInfo functionTextInfo = RetreiveFunctionTexts(functionTextArray, languageIdentifier);
            logger?.InfoFormat("Language identifier = {0}", languageIdentifier);

            var newComObjectsToRelease = new Dictionary<uint, ComObjectInfo>();

            uint currentIndex = 0;
            foreach (ObjectItem oitem in idToObjectItems.Values)
            {
                string dptNumber = oitem.Type;
                string dpstNumber = oitem.TypeFormat;
                string statusObjectId = oitem.Status;
                string comObjectName = oitem.Name;
                string comObjectId = oitem.Command;

                string statusFunctionText = null;
                string commandFunctionText = null;
                // Texts are looked up only when the item has both a class and a function key;
                // otherwise both stay null, and UpdateCommunicationObjects then takes the
                // product's own function text for that object.
                if (functionTextInfo != null && !string.IsNullOrEmpty(oitem.Class) && !string.IsNullOrEmpty(oitem.FunctionKey))
                {
                    statusFunctionText = functionTextInfo.GetLocalizedText(oitem.Class, oitem.FunctionKey, "status");
                    commandFunctionText = functionTextInfo.GetLocalizedText(oitem.Class, oitem.FunctionKey, "command");
                }


                if (!string.IsNullOrEmpty(dptNumber))
                {
                    // Removes both the "dtp_" and "dpt_" spellings, e.g. "dpt_9" becomes "9", so
                    // that only digits are left to parse.
                    dptNumber = dptNumber.Replace("dtp_", "").Replace("dpt_", "");
                }

                // A missing type becomes "0"; UpdateCommunicationObjects then only sets the
                // object's text and leaves type, flags and function text alone.
                if (string.IsNullOrEmpty(dptNumber))
                {
                    dptNumber = "0";
                }

                try
                {
                    // ToUInt16 throws on non-numeric text or values outside 0..65535, which sends
                    // the item to the catch below; the result is widened to uint.
                    uint usedDptNum = Convert.ToUInt16(dptNumber);
                    uint? usedDptSubNum = null;
                    if (!string.IsNullOrEmpty(dpstNumber))
                    {
                        usedDptSubNum = Convert.ToUInt16(dpstNumber);
                    }

                    if (!string.IsNullOrEmpty(statusObjectId))
                    {
                        uint usedComObjectStatusNumber = Convert.ToUInt16(statusObjectId);
                        // Objects listed as unchanged get null flags, which
                        // UpdateCommunicationObjects reads as keeping the current flags; all
                        // others get C, W, T and U set and Read cleared.
                        string flags =  comObjectUnchanged.Contains(usedComObjectStatusNumber) ? null : "CWTU";
                        // The status entry takes the item name with a " Status" suffix and the
                        // status function text, while the command entry below keeps the plain
                        // name.
                        newComObjectsToRelease.Add(usedComObjectStatusNumber, new ComObjectInfo(comObjectName + " Status", usedDptNum, usedDptSubNum, flags, statusFunctionText));
                    }
                    if (!string.IsNullOrEmpty(comObjectId))
                    {
                        uint usedComObjectNumber = Convert.ToUInt16(comObjectId);
                        string flags =  comObjectUnchanged.Contains(usedComObjectNumber) ? null : "CWTU";
                        newComObjectsToRelease.Add(usedComObjectNumber, new ComObjectInfo(comObjectName, usedDptNum, usedDptSubNum, flags, commandFunctionText));
                    }
                }
                catch (Exception e)
                {
                    logger?.ErrorFormat("Error interpreting item {0} : {1}", oitem, e);
                }

                // Also counted for items that failed, so the last item always reports 100; an
                // empty input never reaches the division.
                currentIndex++;
                // Progress is the percentage of items processed, e.g. 3 of 12 gives 25.
                progress?.Invoke((int)(100 * currentIndex / idToObjectItems.Count), Resources.ProgressText_DeterminateParameterValues);
            }

            return newComObjectsToRelease;
        }





        /// <summary>
        /// For object number n, parameter 2n+14 receives the length in bits and parameter 2n+15
        /// receives the datapoint type number, each id written as "P-x_R-x". For example, object 3
        /// gives "P-20_R-20" and "P-21_R-21". Even and odd ids never collide, so distinct object
        /// numbers always give distinct keys. The subtype is not passed, so the length always comes
        /// from the main type, and an unknown type gives length 0.
        /// </summary>
        public static Dictionary<string, uint> GetParameterIdToValue(  Dictionary<uint, ComObjectInfo> newComObjectsToRelease, Dictionary<string, uint> dptNameToLengthDictionary  )
        {
            var newParameterIdToValue = new Dictionary<string, uint>();

            foreach (var kvp in newComObjectsToRelease)
            {
                var comObject = kvp.Value;
                uint dataPointLength = GetObjectLengthInBits(dptNameToLengthDictionary, comObject.DptNumber);
                newParameterIdToValue.Add(string.Format("P-{0}_R-{0}", 2 * kvp.Key + 14), dataPointLength);
                newParameterIdToValue.Add(string.Format("P-{0}_R-{0}", 2 * kvp.Key + 15), comObject.DptNumber);
            }

            return newParameterIdToValue;
        }



        /// <summary>
        /// Tries the exact key first, then a case-insensitive scan of all keys, and returns 0 if
        /// neither matches. Type 9 with subtype 0 looks for "DPT-9"; a non-zero subtype such as 1
        /// switches to "DPST-9-1".
        /// </summary>
        private static uint GetObjectLengthInBits(Dictionary<string, uint> dptNameToLengthDictionary, uint dptNumber, uint dpstNumber = 0)
        {
            uint length = 0;
            string key;
            if (dpstNumber == 0)
            {
                if (dptNameToLengthDictionary.TryGetValue($"DPT-{dptNumber}", out length))
                {
                    return length;
                }

                // Linear fallback for keys stored with other casing, e.g. "dpt-9"; the first match
                // in key order wins.
                key = dptNameToLengthDictionary.Keys.FirstOrDefault(d => d.Equals($"DPT-{dptNumber}", StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    dptNameToLengthDictionary.TryGetValue(key, out length);
                }

                return length;
            }

            if (dptNameToLengthDictionary.TryGetValue($"DPST-{dptNumber}-{dpstNumber}", out length))
            {
                return length;
            }

            key = dptNameToLengthDictionary.Keys.FirstOrDefault(d => d.Equals($"DPST-{dptNumber}-{dpstNumber}", StringComparison.OrdinalIgnoreCase));
            if (key != null)
            {
                dptNameToLengthDictionary.TryGetValue(key, out length);
            }

            return length;
        }



        /// <summary>
        /// An empty array returns an empty FunctionTextInfo without decompressing. Otherwise the
        /// bytes are zlib-uncompressed and read as text by a StreamReader, which defaults to UTF-8
        /// with byte-order-mark detection. The text is then passed as JSON, together with the
        /// language identifier, to the FunctionTextInfo instance.
        /// </summary>
        private static FunctionTextInfo RetreiveFunctionTexts(byte[] functionTextBytes, string languageIdentifier = "en")
        {
            var functionTextInfo = new FunctionTextInfo();

            if (0 == functionTextBytes.Length)
            {
                return functionTextInfo;
            }

            byte[] uncompressedArray = FkpFile.ZlibUncompress(functionTextBytes);
            // An empty decompression result leaves the FunctionTextInfo empty, just as an empty
            // input does.
            if (uncompressedArray.Length != 0)
            {
                using (var memoryStream = new MemoryStream(uncompressedArray))
                {
                    memoryStream.Position = 0;
                    using (var reader = new StreamReader(memoryStream))
                    {
                        var json = reader.ReadToEnd();
                        functionTextInfo.RetreiveFunctionTexts(json, languageIdentifier);
                    }
                }
            }

            return functionTextInfo;
        }
    }
}
