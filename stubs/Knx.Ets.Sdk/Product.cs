// Stand-in for ETS's SDK (Knx.Ets.Sdk): ETS is the host program and no registry serves it.
using Knx.Ets.Common.Types.Enumerations;

namespace Knx.Ets.Sdk.Product
{
    public class ParameterRef
    {
        public Parameter Parameter { get; set; }
    }

    public class Parameter
    {
        public ParameterType ParameterType { get; set; }
    }

    public class ParameterType
    {
    }

    public class ParameterTypeNumber : ParameterType
    {
        public NumberTypes NumberType { get; set; }
    }

    public class ParameterTypeRestriction : ParameterType
    {
    }

    public class ComObjectRef
    {
        public string FunctionText { get; set; }
        public uint SizeInBit { get; set; }
    }
}
