/*
 * Immutable record of five values set once in the constructor: a name, a DPT number, an optional
 * DPST number, a flag string and a function text; the debugger shows all of them except the DPST
 * number.
 */
using System.Diagnostics;

namespace Ixmebex.KnxPanel.Model
{
    [DebuggerDisplay("{Name} {DptNumber} {Flags} {FunctionText}")]
    public class ComObjectInfo
    {
        public ComObjectInfo(string name, uint dptNumber, uint? dpstNumber, string flags, string functionText)
        {
            Name         = name;
            Flags        = flags;
            DptNumber    = dptNumber;
            DpstNumber   = dpstNumber;
            FunctionText = functionText;
        }

        public string Name { get; }

        public uint DptNumber { get; }

        public uint? DpstNumber { get; }

        public string Flags { get; }

        public string FunctionText { get; }
    }
}
