// Stand-in for the host's convert library (not the host's code): the interfaces through which the
// process simulator calls a block converter and its collection, with the members the converters use.
using System.Collections;
using AspenTech.AspenPlus.Happ;

namespace AspenTech.AspenPlus.APConvert
{
    /// <summary>The converters that one registered class offers; items are 1-based.</summary>
    public interface IAPConverterCollection
    {
        object this[int i] { get; }
        int Count { get; }
        IEnumerator GetEnumerator();
    }

    /// <summary>Turns a block of BaseSourceType into one of BaseDestinationType.</summary>
    public interface IAPBlockConverter
    {
        string BaseDestinationType { get; }
        string BaseSourceType { get; }
        string Description { get; }
        string DestLibraryFile { get; }
        string DestLibraryModelType { get; }
        string DestLibraryName { get; }
        string DisplayName { get; }
        /// <summary>Called on the old block before it is replaced.</summary>
        void PreConvert(IHNode pNode);
        /// <summary>Called on the new block after it replaced the old one.</summary>
        void PostConvert(IHNode pNode);
    }

    /// <summary>A converter that may cancel: PreConvert2 gives 0 to go on, anything else cancels.</summary>
    public interface IAPBlockConverter2 : IAPBlockConverter
    {
        int PreConvert2(IHNode pNode);
    }
}
