/*
 * Exposes converter collections through COM: each of the four registered classes only passes a
 * fixed type name to the shared base constructor. The base constructor picks the converter class
 * from that name and stores one instance in a list. Callers then reach it through a 1-based
 * indexer, Count or an enumerator.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using AspenTech.AspenPlus.APConvert;

namespace HeatExchanger 
{
    [ComVisible(true)]
    [GuidAttribute("AF97C3AC-60D3-47E0-BDB0-EB5DC38B103F")]
    [ProgId("HeatExchanger.AerToHetxConverterCollection.38.0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AerToHetxConverterCollection : ConverterCollection
    {
        public AerToHetxConverterCollection()
            : base("Aerotran")
        {
        }
    }

    [ComVisible(true)]
    [GuidAttribute("BE8FC324-BADE-471E-85F4-1F8BE9E5542A")]
    [ProgId("HeatExchanger.HetToHetxConverterCollection.38.0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class HetToHetxConverterCollection : ConverterCollection
    {
        public HetToHetxConverterCollection()
            : base("Hetran")
        {
        }
    }

    [ComVisible(true)]
    [GuidAttribute("F0199608-39AC-4ADE-8576-86CBE84DA905")]
    [ProgId("HeatExchanger.MixerToHeaterConverterCollection.38.0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MixerToHeaterConverterCollection : ConverterCollection
    {
        public MixerToHeaterConverterCollection()
            : base("Mixer")
        {
        }
    }

    [ComVisible(true)]
    [GuidAttribute("88AF697F-5589-40C1-9C84-FD8563E63961")]
    [ProgId("HeatExchanger.HeaterToHeatxConverterCollection.38.0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class HeaterToHeatxConverterCollection : ConverterCollection
    {
        public HeaterToHeatxConverterCollection()
            : base("Heater")
        {
        }
    }

    /// <summary>
    /// The base is hidden from COM, so COM clients create it only through the registered
    /// subclasses.
    /// </summary>
    [ComVisible(false)]
    public class ConverterCollection : IAPConverterCollection
    {
        /// <summary>
        /// The constructor adds the only element, so this list always holds exactly one converter.
        /// </summary>
        private ArrayList convertCollection;

        private HeatExchangeConverter heatExchangeConverter;
        private MixerConverter mixerConverter;
        private HeaterConverter heaterConverter;

        public string convertType;

        public ConverterCollection(string type) 
        {
            convertType = type;
            convertCollection = new ArrayList();
            // Matching ignores case through ToUpper, so "Mixer" becomes "MIXER" and gets a
            // MixerConverter. "Aerotran" and "Hetran" match neither test and get a
            // HeatExchangeConverter. A null type throws at ToUpper.
            if (type.ToUpper() == "MIXER")
            {
                this.mixerConverter = new MixerConverter(convertType);
                convertCollection.Add(this.mixerConverter);
            }
            else if (type.ToUpper() == "HEATER")
            {
                this.heaterConverter = new HeaterConverter(convertType);
                convertCollection.Add(this.heaterConverter);
            }
            else
            {
                this.heatExchangeConverter = new HeatExchangeConverter(convertType);
                convertCollection.Add(this.heatExchangeConverter);
            }
        }

        /// <summary>
        /// The index is 1-based. i=1 returns list element 0, while i=0 or i=2 throws
        /// ArgumentOutOfRangeException from ArrayList.
        /// </summary>
        public object this[int i]
        {
            get { return this.convertCollection[i-1]; }
        }

        public int Count
        {
            // This is always 1, since nothing adds to the list after construction.
            get { return convertCollection.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return convertCollection.GetEnumerator();
        }
    }
}
