/*
 * Unit tests for the panel model and its helpers. They cover resolving function texts, expanding
 * thermo elements, rejecting a doubled function id, cutting parameter ref ids, diffing item sets,
 * packing version numbers and removing global services. Compressed inputs are built with
 * KspFile.Compressed, so the parsers read the same zlib format as a real export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Ixmebex.KnxPanel.Service;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    public class ModelTests
    {
        [Fact]
        public void FunctionTextsResolveInTheLanguageWithEnglishFallbackAndAmbiguousItemsAreDropped()
        {
            // Texts are keyed by element class, then function key, then status or command, then
            // language; "switch.status" has German, while "switch.command" has only English.
            var functionTexts = KspFile.Compressed(@"{
  ""psoe_button"": { ""switch"": {
    ""status"": { ""en"": ""Switch state"", ""de"": ""Schaltstatus"" },
    ""command"": { ""en"": ""Switch"" } } },
  ""psoe_value"": {
    ""value"": { ""status"": { ""en"": ""Value"" } },
    ""limit"": { ""a.status"": { ""en"": ""Low"" }, ""b.status"": { ""en"": ""High"" } } }
}");
            var items = ObjectItems.Retrieve(KspFile.Compressed(KspFile.Panel), null);

            // The result is keyed by object number, taken from each item's status and command
            // fields, so items 1 and 2 give keys 3, 4 and 5; the release list is empty.
            var comObjects = ComObjectsToRelease.Retrieve(items, functionTexts, "de", new List<uint>(), null, CancellationToken.None, null);

            // With language "de", number 3 gets the German text, while number 4 has no German
            // entry and falls back to the English "Switch".
            Assert.Equal("Schaltstatus", comObjects[3].FunctionText);
            Assert.Equal("Switch", comObjects[4].FunctionText);
            Assert.Null(comObjects[5].FunctionText);
        }

        [Fact]
        public void ThermoIdsResolveToTheirThermoLogicElement()
        {
            // The thermo element maps "mode" to item 1 directly, and thermo t1 adds "idactual" as
            // item 2 and its "setpoint" item as item 3.
            var items = ObjectItems.Retrieve(KspFile.Compressed(@"{
  ""elements"": { ""objects_list"": {
    ""e1"": { ""@class"": ""psoe_thermo_logic"", ""thermo_id"": ""t1"", ""function_map"": { ""mode"": ""1"" } } } },
  ""thermo"": { ""objects_list"": { ""t1"": { ""thermo"": { ""idactual"": ""2"", ""items"": { ""setpoint"": ""3"" } } } } },
  ""items"": { ""objects_list"": { ""1"": { ""status"": ""10"" }, ""2"": { ""status"": ""11"" }, ""3"": { ""status"": ""12"" } } }
}"), null);

            Assert.Equal(new[] { "mode", "idactual", "setpoint" }, items.Values.Select(i => i.FunctionKey));
            // Items reached through the thermo entry still take the class and id of the element
            // that references it.
            Assert.All(items.Values, i => Assert.Equal("psoe_thermo_logic", i.Class));
            Assert.All(items.Values, i => Assert.Equal("e1", i.ElementId));
        }

        [Fact]
        public void DoubledFunctionIdGivesTheInvalidFormatMessage()
        {
            // Both elements map "switch" to item 1, so one item would belong to two elements.
            var panel = KspFile.Compressed(@"{
  ""elements"": { ""objects_list"": {
    ""e1"": { ""@class"": ""psoe_button"", ""function_map"": { ""switch"": ""1"" } },
    ""e2"": { ""@class"": ""psoe_button"", ""function_map"": { ""switch"": ""1"" } } } },
  ""items"": { ""objects_list"": { } }
}");
            // Retrieve reports this as a plain Exception that carries the invalid format resource
            // text.
            var ex = Assert.Throws<Exception>(() => ObjectItems.Retrieve(panel, null));
            Assert.Equal(Resources.ErrorMessage_InvalidFormat, ex.Message);
        }

        /// <summary>
        /// The expected values keep the id from its P-, UP- or MD- segment onward; an O- segment or
        /// an empty id gives null.
        /// </summary>
        [Theory]
        [InlineData("M-0004_A-0131_P-3_R-3", "P-3_R-3")]
        [InlineData("M-0004_A-0131_UP-7_R-9", "UP-7_R-9")]
        [InlineData("M-0004_A-0131_MD-1_UP-3_R-26", "MD-1_UP-3_R-26")]
        [InlineData("M-0004_A-0131_O-3", null)]
        [InlineData("", null)]
        public void ParameterRefUniquePart(string id, string expected)
        {
            Assert.Equal(expected, Utils.GetParameterRefUniquePart(id));
        }

        [Fact]
        public void DifferencesCollectUnchangedStatusAndCommandNumbers()
        {
            // Item 1 differs from next only in Name, and item 2 has the non-numeric status "x".
            var current = new Dictionary<uint, ObjectItem>
            {
                { 1, new ObjectItem { Id = "1", Status = "3", Command = "4", Name = "Light", Type = "dpt_1" } },
                { 2, new ObjectItem { Id = "2", Status = "x", Name = "Broken" } }
            };
            // Item 7 exists only in next.
            var next = new Dictionary<uint, ObjectItem>
            {
                { 1, new ObjectItem { Id = "1", Status = "3", Command = "4", Name = "Lamp", Type = "dpt_1" } },
                { 2, new ObjectItem { Id = "2", Status = "x", Name = "Broken" } },
                { 7, new ObjectItem { Id = "7", Status = "9" } }
            };

            var messages = Utils.GetDifferences(current, next, null, null, out var unchanged);

            Assert.Empty(messages);
            // Only 3 and 4 are collected: they are item 1's numbers present in both sets, "x" is
            // not a number, and item 7's 9 is new.
            Assert.Equal(new uint[] { 3, 4 }, unchanged);
        }

        [Fact]
        public void VersionPacksIntoTheVersionParameterAndBack()
        {
            // Worked number: major 33 packs as 1, so (1 << 11) | (2 << 6) | 3 = 2048 + 128 + 3 =
            // 2179; only the low bits of major survive at shift 11.
            var packed = VersionInfo.Convert2UShort(new VersionInfo { major = "33", minor = "2", revision = "3" });
            Assert.Equal((1 << 11) | (2 << 6) | 3, packed);

            var version = VersionInfo.Convert2VersionInfo(packed);
            Assert.Equal(new[] { "1", "2", "3" }, new[] { version.major, version.minor, version.revision });
        }

        [Fact]
        public void RegisteringNullRemovesAService()
        {
            // The registry is global and static, so the test clears it again at the end to avoid
            // leaving a logger factory behind for other tests.
            var factory = new EtsLoggerFactory();
            ServiceProvider.AddGlobalService(typeof(ILoggerFactory), factory);
            Assert.Same(factory, ServiceProvider.Global.GetService<ILoggerFactory>());

            ServiceProvider.AddGlobalService(typeof(ILoggerFactory), null);
            Assert.Null(ServiceProvider.Global.GetService<ILoggerFactory>());
        }
    }
}
