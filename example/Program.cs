// The host's part of Convert To, and no more: the process simulator itself is a stand-in here.
// Usage: ConvertTo.exe <flowsheet.xml> <block>
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AspenTech.AspenPlus.APConvert;
using AspenTech.AspenPlus.Happ;
using HeatExchanger;

namespace ConvertTo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a cancelled or failed conversion, 0 for
            // success.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ConvertTo.exe <flowsheet.xml> <block>");
                return 2;
            }
            try
            {
                // Loading sits inside the try, so an unreadable flowsheet file also ends as a
                // failure message with code 1.
                HNode block = Convert(HNode.Load(args[0]), args[1]);
                if (block == null)
                {
                    Console.WriteLine("The conversion was cancelled.");
                    return 1;
                }
                Print(block);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("The conversion failed: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Converts Data/Blocks/blockName of the flowsheet with the registered converter of its type;
        /// gives the new block, or null when the converter cancels.
        /// </summary>
        public static HNode Convert(HNode flowsheet, string blockName)
        {
            // A missing Data, Blocks or block node makes FindNode give null, reported as the
            // ArgumentException below.
            HNode block = (HNode)flowsheet.FindNode("Data/Blocks/" + blockName);
            if (block == null)
                throw new ArgumentException("No block " + blockName + " in the flowsheet.");
            // Qualified because this class's Convert method hides System.Convert; the block's
            // value is its model type.
            string type = System.Convert.ToString(block.Value);

            // Each class with a ProgId is a registration; the first converter for the type is taken.
            foreach (Type registered in typeof(ConverterCollection).Assembly.GetTypes())
            {
                var progId = (ProgIdAttribute)Attribute.GetCustomAttribute(registered, typeof(ProgIdAttribute));
                if (progId == null)
                    continue;
                // Each class with a ProgId is created through its parameterless constructor; items
                // count from 1, so the loop runs to Count inclusive.
                var collection = (IAPConverterCollection)Activator.CreateInstance(registered);
                for (int i = 1; i <= collection.Count; i++)
                {
                    var converter = (IAPBlockConverter)collection[i];
                    // Ordinal and case-sensitive: "mixer" would not match a source type of
                    // "Mixer".
                    if (converter.BaseSourceType != type)
                        continue;
                    Console.WriteLine("{0}: {1}\n{2}\n{3} -> {4}", progId.Value, converter.DisplayName,
                        converter.Description, converter.BaseSourceType, converter.BaseDestinationType);

                    // PreConvert2 can cancel: a nonzero result returns null before the flowsheet
                    // is touched, while a plain PreConvert cannot stop the conversion.
                    var converter2 = converter as IAPBlockConverter2;
                    if (converter2 != null)
                    {
                        if (converter2.PreConvert2(block) != 0)
                            return null;
                    }
                    else
                        converter.PreConvert(block);

                    // The library is read from the executable's folder, not the working directory.
                    HNode library = HNode.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library.xml"));
                    // Order matters: PreConvert has read the old block, the model copy then takes
                    // its name and place, and the same converter instance writes into it in
                    // PostConvert.
                    HNode newBlock = block.ReplaceBy(library.Child(converter.BaseDestinationType));
                    converter.PostConvert(newBlock);
                    return newBlock;
                }
            }
            throw new InvalidOperationException("No converter takes a " + type + " block.");
        }

        private static void Print(HNode block)
        {
            Console.WriteLine("{0}: {1}", block.Name, block.Value);
            Console.WriteLine("Ports:");
            // Each port's children are the streams connected to it.
            foreach (HNode port in block.Child("Ports").Children)
                Console.WriteLine("  {0}: {1}", port.Name, string.Join(", ", port.Children.Select(s => s.Name)));
            Console.WriteLine("Input:");
            // Inputs without a value are skipped; the unit column prints as its raw number.
            foreach (HNode input in block.Child("Input").Children.Where(n => n.Value != null))
            {
                object unit = input.get_AttributeValue(HNode.UnitCol);
                Console.WriteLine("  {0} = {1}{2}", input.Name, input.Value, unit == null ? "" : " (unit column " + unit + ")");
            }
            Console.WriteLine("Comments:");
            foreach (HNode comment in block.Child("Comments").Children)
                Console.WriteLine("  " + comment.Value);
        }
    }
}
