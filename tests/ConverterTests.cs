/*
 * Drives ConvertTo.Program.Convert over fresh copies of the flowsheet in sample.xml and checks the
 * converted blocks: their ports, inputs, unit columns and comments, or the message with which a
 * converter refuses. Message boxes are answered by a Windows Forms timer, which reads each box's
 * text through a non-public field, so the boxes must be modal and pump messages while the
 * conversion waits. Every conversion starts from a known cursor handle and afterwards asserts that
 * this handle is current again, whether the conversion succeeded, refused or threw. Some tests
 * call a converter directly, PreConvert on an old block and then PostConvert on a model from
 * library.xml, to reach cases that a full conversion hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AspenTech.AspenPlus.APConvert;
using AspenTech.AspenPlus.Happ;
using AspenTech.AspenPlus.Localization;
using Xunit;

namespace HeatExchanger.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Reads a box's text from a non-public field of the nested form class behind MessageBox;
        /// if that nested class is missing, the static initializer throws and no test in the class
        /// can run.
        /// </summary>
        private static readonly FieldInfo boxText = typeof(MessageBox)
            .GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Runs act, answering each message box it shows; gives the boxes' texts.</summary>
        private static List<string> Answering(DialogResult answer, Action act)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which the modal box pumps
            // while act waits inside MessageBox.Show, so every 20 ms any open box is answered.
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    // Any open form without a result yet is taken for a message box; ToList takes
                    // a snapshot, because setting DialogResult closes the form and changes
                    // Application.OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.DialogResult == DialogResult.None).ToList())
                    {
                        shown.Add((string)boxText.GetValue(box));
                        // Setting DialogResult ends the modal box with that result, so the
                        // converter gets answer, for example No to cancel in the heat-stream test.
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                act();
            }
            return shown;
        }

        /// <summary>
        /// SetCursor gives back the handle that was current before the call, so setting userCursor
        /// again both reads the cursor and leaves userCursor current.
        /// </summary>
        [DllImport("user32")]
        private static extern IntPtr SetCursor(IntPtr cursor);

        /// <summary>The cursor that was current before a conversion, and must be current again after it.</summary>
        private static readonly IntPtr userCursor = new IntPtr(1);

        /// <summary>
        /// Loaded once; each test that changes it works on a Copy, so no change leaks into another
        /// test.
        /// </summary>
        private static readonly HNode sample = HNode.Load("sample.xml");

        private static HNode Node(HNode root, string path)
        {
            return (HNode)root.FindNode(path);
        }

        /// <summary>
        /// The path must exist and must not name the root, since the node is taken out of its
        /// parent's Children.
        /// </summary>
        private static void Remove(HNode root, string path)
        {
            HNode node = Node(root, path);
            node.Parent.Children.Remove(node);
        }

        /// <summary>
        /// Converts a block of a fresh copy of the sample, changed first by change, as the example does;
        /// checks that the user's cursor is back however the conversion ends.
        /// </summary>
        private static HNode Convert(string block, Action<HNode> change = null, DialogResult answer = DialogResult.OK, List<string> shown = null)
        {
            HNode flowsheet = sample.Copy(sample.Name);
            change?.Invoke(flowsheet);
            HNode converted = null;
            SetCursor(userCursor);
            try
            {
                // An exception from Convert passes through Answering, so shown is left unchanged
                // and the caller sees the exception.
                List<string> texts = Answering(answer, () => converted = ConvertTo.Program.Convert(flowsheet, block));
                shown?.AddRange(texts);
            }
            finally
            {
                // Runs after an exception too; a failing assertion here replaces the exception the
                // conversion threw.
                Assert.Equal(userCursor, SetCursor(userCursor));
            }
            return converted;
        }

        private static string[] Streams(HNode block, string port)
        {
            return Node(block, "Ports/" + port).Children.Select(s => s.Name).ToArray();
        }

        private static object Input(HNode block, string name)
        {
            return Node(block, "Input/" + name).Value;
        }

        private static object Unit(HNode block, string name)
        {
            return Node(block, "Input/" + name).get_AttributeValue(HNode.UnitCol);
        }

        [Fact]
        public void AerotranBecomesHeatxInRigorousAerotranMode()
        {
            HNode heatx = Convert("B4");
            Assert.Equal("HEATX", heatx.Value);
            Assert.Equal(new[] { "S9" }, Streams(heatx, "H(IN)"));
            Assert.Equal(new[] { "S10" }, Streams(heatx, "H(OUT)"));
            Assert.Equal(new[] { "S11" }, Streams(heatx, "C(IN)"));
            Assert.Equal(new[] { "S12" }, Streams(heatx, "C(OUT)"));
            Assert.Equal("AEROTRAN-RIG", Input(heatx, "MODE"));
            Assert.Equal("RATING", Input(heatx, "PROGRAM_MODE"));
            Assert.Equal(850.0, Input(heatx, "HOT_FILM"));
            Assert.Equal(3, Unit(heatx, "HOT_FILM"));
        }

        [Fact]
        public void HetranBecomesHeatxInRigorousHetranMode()
        {
            HNode heatx = Convert("B3");
            Assert.Equal(new[] { "S7" }, Streams(heatx, "C(IN)"));
            Assert.Equal("HETRAN-RIG", Input(heatx, "MODE"));
        }

        [Fact]
        public void MixerBecomesHeaterWithItsStreamsInputsAndComments()
        {
            HNode heater = Convert("B1");
            Assert.Equal("HEATER", heater.Value);
            Assert.Equal(new[] { "S1", "S2" }, Streams(heater, "F(IN)"));
            Assert.Equal(new[] { "S3" }, Streams(heater, "P(OUT)"));
            Assert.Equal("PD", Input(heater, "SPEC_OPT"));
            Assert.Equal(0.0, Input(heater, "DUTY"));
            Assert.Equal(-0.2, Input(heater, "PRES"));
            Assert.Equal(5, Unit(heater, "PRES"));
            Assert.Equal(320.0, Input(heater, "T_EST"));
            Assert.Equal(2, Unit(heater, "T_EST"));
            Assert.Equal("NRTL", Input(heater, "OPSETNAME"));
            Assert.Equal("YES", Input(heater, "CHECK_FREE_W"));
            Assert.Equal(new object[] { "Mixes the two feeds", "Pressure drop 0.2 bar" }, Node(heater, "Comments").Children.Select(c => c.Value));
        }

        [Fact]
        public void CoolingHeaterBecomesHotSideOfHeatx()
        {
            // The sample's B2 has a negative duty (-1500 kW), so its stream becomes the hot side
            // and CW the cold utility.
            HNode heatx = Convert("B2");
            Assert.Equal(new[] { "S3" }, Streams(heatx, "H(IN)"));
            Assert.Equal(new[] { "S4" }, Streams(heatx, "H(OUT)"));
            Assert.Empty(Streams(heatx, "C(IN)"));
            Assert.Equal(2.0, Input(heatx, "1NPHASE"));
            Assert.Equal("NRTL", Input(heatx, "HOPSET"));
            Assert.Equal("CW", Input(heatx, "COLD_UTIL"));
            Assert.Equal(0.001, Input(heatx, "DUTY_TOL"));
            Assert.Equal("DUTY", Input(heatx, "SPEC"));
            // DUTY -1500 kW is below zero in W too, so it lands positive, in kW.
            Assert.Equal(1500.0, Input(heatx, "VALUE"));
            Assert.Equal(2, Unit(heatx, "VALUE"));
            Assert.Equal(new object[] { "Product cooler" }, Node(heatx, "Comments").Children.Select(c => c.Value));
        }

        [Fact]
        public void CollectionPicksConverterByTypeIgnoringCaseAndCountsFromOne()
        {
            // Types match ignoring case ("mixer", "HEATER"), and Hetran maps to the heat-exchange
            // converter; index 0 throws because items count from 1.
            Assert.IsType<MixerConverter>(new ConverterCollection("mixer")[1]);
            Assert.IsType<HeaterConverter>(new ConverterCollection("HEATER")[1]);
            Assert.IsType<HeatExchangeConverter>(new ConverterCollection("Hetran")[1]);
            var collection = new ConverterCollection("Aerotran");
            Assert.Equal(1, collection.Count);
            Assert.Throws<ArgumentOutOfRangeException>(() => collection[0]);
        }

        [Fact]
        public void HeaterWithZeroDutyBecomesColdSide()
        {
            // Zero duty counts as heating: with the utility made hot (HCOOL_VALUE nonzero), the
            // stream goes to the cold side instead of the bothHot refusal.
            HNode heatx = Convert("B2", f =>
            {
                Node(f, "Data/Blocks/B2/Output/QCALC").Value = 0.0;
                Node(f, "Data/Utilities/CW/Output/HCOOL_VALUE").Value = 4.2;
            });
            Assert.Equal(new[] { "S3" }, Streams(heatx, "C(IN)"));
            Assert.Equal(new[] { "S4" }, Streams(heatx, "C(OUT)"));
            Assert.Empty(Streams(heatx, "H(IN)"));
            Assert.Equal(2.0, Input(heatx, "2NPHASE"));
            Assert.Equal("NRTL", Input(heatx, "COPSET"));
            Assert.Equal("CW", Input(heatx, "HOT_UTIL"));
            Assert.Equal(2.0, Input(heatx, "PRES_COLD"));
            Assert.Null(Input(heatx, "1NPHASE"));
        }

        /// <summary>
        /// Each row is one change to B2 and the single message expected; Convert copies the sample
        /// for every row, so the changes never meet.
        /// </summary>
        public static IEnumerable<object[]> HeaterRefusals()
        {
            const string b2 = "Data/Blocks/B2/";
            yield return new object[] { (Action<HNode>)(f => Remove(f, b2 + "Output/QCALC")), WpfMMDialogResources.ConvertTo_Heat_Duty };
            yield return new object[] { (Action<HNode>)(f => Node(f, "Data/Utilities/CW/Input/CALOPT").Value = "TEMP"), WpfMMDialogResources.ConvertTo_wrongUtility };
            // A nonzero HCOOL_VALUE puts CW on the hot side while B2's negative duty keeps its
            // stream hot; the next row instead makes the duty positive against the sample's cold
            // utility.
            yield return new object[] { (Action<HNode>)(f => Node(f, "Data/Utilities/CW/Output/HCOOL_VALUE").Value = 4.2), WpfMMDialogResources.ConvertTo_bothHot };
            yield return new object[] { (Action<HNode>)(f => Node(f, b2 + "Output/QCALC").Value = 10.0), WpfMMDialogResources.ConvertTo_bothCold };
            yield return new object[] { (Action<HNode>)(f => Node(f, b2 + "Ports/F(IN)").Append(new HNode("S1"))), WpfMMDialogResources.ConvertTo_Multip_Feeds };
        }

        [Theory]
        [MemberData(nameof(HeaterRefusals))]
        public void HeaterRefusesWithItsMessage(Action<HNode> change, string message)
        {
            var shown = new List<string>();
            // A refusal returns null after exactly one box, answered OK.
            Assert.Null(Convert("B2", change, DialogResult.OK, shown));
            Assert.Equal(new[] { message }, shown);
        }

        [Fact]
        public void ConvertersRefuseAMissingNode()
        {
            // Converters are called directly here, so the cursor check that Convert does is
            // repeated by hand after each call.
            int result = 0;
            SetCursor(userCursor);
            Assert.Equal(new[] { WpfMMDialogResources.ConvertTo_Node }, Answering(DialogResult.OK, () => result = new HeaterConverter("Heater").PreConvert2(null)));
            Assert.Equal(1, result);
            Assert.Equal(userCursor, SetCursor(userCursor));
            Assert.Equal(new[] { WpfMMDialogResources.ConvertTo_Node }, Answering(DialogResult.OK, () => result = new MixerConverter("Mixer").PreConvert2(null)));
            Assert.Equal(1, result);
            Assert.Equal(userCursor, SetCursor(userCursor));
            // PreConvert cannot refuse: the host goes on, and PostConvert restores nothing.
            var converter = new HeatExchangeConverter("Hetran");
            // This text is a literal, not a localization text, and PreConvert has no result
            // through which to refuse.
            Assert.Equal(new[] { "pNode is not available." }, Answering(DialogResult.OK, () => converter.PreConvert(null)));
            HNode heatx = HNode.Load("library.xml").Child("HEATX");
            converter.PostConvert(heatx);
            Assert.Null(Input(heatx, "MODE"));
            Assert.Equal(userCursor, SetCursor(userCursor));
        }

        [Theory]
        [InlineData("B1")]
        [InlineData("B2")]
        [InlineData("B3")]
        public void ConversionFailsWhenTheBlockCannotBeRead(string block)
        {
            // Assert.Throws accepts exactly System.Exception, not a subclass such as
            // NullReferenceException, so the conversion must throw that very type when the block
            // lacks its Connections folder.
            Assert.Throws<Exception>(() => Convert(block, f => Remove(f, "Data/Blocks/" + block + "/Connections")));
        }

        [Fact]
        public void HeaterWithHeatStreamGoesOnOnlyWhenAnsweredYes()
        {
            // A stream on B2's outlet heat port makes the converter ask; No cancels with null, Yes
            // converts as usual.
            Action<HNode> heatStream = f => Node(f, "Data/Blocks/B2/Ports/HS(OUT)").Append(new HNode("Q1"));
            var shown = new List<string>();
            Assert.Null(Convert("B2", heatStream, DialogResult.No, shown));
            Assert.Equal(new[] { WpfMMDialogResources.ConvertTo_Heat_Stream }, shown);
            Assert.Equal(new[] { "S3" }, Streams(Convert("B2", heatStream, DialogResult.Yes), "H(IN)"));
        }

        [Theory]
        [InlineData("TP", "T-HOT", "Input/TEMP", -10.0, "Input/PRES")]
        [InlineData("TV", "T-HOT", "Input/TEMP", -10.0, "Output/B_PRES")]
        [InlineData("PQ", "DUTY", "Output/QCALC", 1500000.0, "Input/PRES")]
        [InlineData("DTV", "DECR-HOT", "Input/DELT", 20.0, "Output/B_PRES")]
        [InlineData("PDEGSUB", "DEGSUB-HOT", "Input/DEGSUB", 30.0, "Input/PRES")]
        [InlineData("DEGSUPDPPARM", "DEGSUP-COLD", "Input/DEGSUP", 40.0, "Output/B_PRES")]
        [InlineData("pv", "VFRAC-HOT", "Input/VFRAC", -50.0, "Input/PRES")]
        public void HeaterSpecMapsToHeatxSpecValueAndPressure(string specOpt, string spec, string valueFrom, double value, string pressureFrom)
        {
            // heater keeps the old block object; ReplaceBy only swaps the slot in the parent, so
            // valueFrom and pressureFrom can still be read from it after the conversion.
            HNode heater = null;
            HNode heatx = Convert("B2", f =>
            {
                heater = Node(f, "Data/Blocks/B2");
                Node(heater, "Input/SPEC_OPT").Value = specOpt;
                // Signed values lose a sign that is below zero in column 1; TEMP and VFRAC keep theirs.
                var inputs = new Dictionary<string, double> { { "TEMP", -10 }, { "DELT", -20 }, { "DEGSUB", -30 }, { "DEGSUP", 40 }, { "VFRAC", -50 } };
                foreach (var input in inputs)
                {
                    // Unit row 2 and column 3 are F in the stub's table: DELT -20 F is about -11.1
                    // K, below zero in column 1, so VALUE comes out 20, still in column 3.
                    HNode node = Node(heater, "Input").Append(new HNode(input.Key, input.Value));
                    node.Attributes[HNode.UnitRow] = 2;
                    node.Attributes[HNode.UnitCol] = 3;
                }
            });
            // TP, PQ, PDEGSUB and pv take the pressure from Input/PRES, while TV, DTV and
            // DEGSUPDPPARM take Output/B_PRES; the lowercase pv shows the option is matched
            // ignoring case.
            Assert.Equal(spec, Input(heatx, "SPEC"));
            Assert.Equal(value, Input(heatx, "VALUE"));
            Assert.Equal(Node(heater, valueFrom).get_AttributeValue(HNode.UnitCol), Unit(heatx, "VALUE"));
            Assert.Equal(Node(heater, pressureFrom).Value, Input(heatx, "PRES_HOT"));
        }

        [Fact]
        public void MixerRefusesWithItsMessage()
        {
            // Each lambda is its own delegate instance, so the four keys stay distinct.
            var cases = new Dictionary<Action<HNode>, string>
            {
                { f => Node(f, "Data/Blocks/B1/Ports/HS(IN)").Append(new HNode("Q1")), WpfMMDialogResources.ConvertTo_Mixer_Stream },
                { f => Node(f, "Data/Blocks/B1/Ports/WS(OUT)").Append(new HNode("W1")), WpfMMDialogResources.ConvertTo_Mixer_Stream },
                { f => Node(f, "Data/Blocks/B1/CC Nodes/BKOP").Value = "FALSE", WpfMMDialogResources.ConvertTo_Input_Incomplete },
                { f => Node(f, "Data/Blocks/B1/Connections/S3").Value = "WS(OUT)", WpfMMDialogResources.ConvertTo_WorkStream },
            };
            // A stream added to a heat or work port gives Mixer_Stream, while a connection whose
            // value names WS(OUT) gives WorkStream, so the two refusals read Ports and Connections
            // apart.
            foreach (var refusal in cases)
            {
                var shown = new List<string>();
                Assert.Null(Convert("B1", refusal.Key, DialogResult.OK, shown));
                Assert.Equal(new[] { refusal.Value }, shown);
            }
        }

        [Fact]
        public void MixerWithoutBkopGoesOn()
        {
            // Only a BKOP that is present and FALSE refuses; without the node the mixer converts.
            HNode heater = Convert("B1", f => Remove(f, "Data/Blocks/B1/CC Nodes/BKOP"));
            Assert.Equal("HEATER", heater.Value);
        }

        [Theory]
        [InlineData("B1", "HEATER", "OPSETNAME TRUE_COMPS", "TOL ENERGY_BAL")]
        [InlineData("B2", "HEATX", "HOPSET HTRUE_COMPS", "1FTOL COLD_UTIL PROP_LEVEL")]
        public void ConverterClearsOnlyOpsetThroughTrueCompsWhenTheyAreMissing(string block, string destination, string cleared, string kept)
        {
            // PreConvert2 runs on a block that is never replaced, and PostConvert on a separate
            // fresh model.
            HNode source = Node(sample.Copy(sample.Name), "Data/Blocks/" + block);
            // Only inputs the block has are cleared; UTILITY_ID is skipped where the block lacks
            // it.
            foreach (string name in new[] { "OPSETNAME", "UTILITY_ID" })
                if (source.FindNode("Input/" + name) != null)
                    Node(source, "Input/" + name).Value = null;
            var converter = (IAPBlockConverter2)new ConverterCollection((string)source.Value)[1];
            Assert.Equal(0, converter.PreConvert2(source));
            HNode target = HNode.Load("library.xml").Child(destination);
            string[] names = (cleared + " " + kept).Split(' ');
            // Each named input starts as "default", so one the converter leaves alone keeps it and
            // one it clears becomes null; for B2, HOPSET and HTRUE_COMPS become null while 1FTOL,
            // COLD_UTIL and PROP_LEVEL stay "default".
            foreach (string name in names)
                Node(target, "Input/" + name).Value = "default";
            converter.PostConvert(target);
            Assert.Equal(names.Select(n => cleared.Split(' ').Contains(n) ? null : "default"), names.Select(n => Input(target, n)));
        }

        [Fact]
        public void HeatxSkipsPortsAndInputsItLacks()
        {
            HNode hetran = Node(sample.Copy(sample.Name), "Data/Blocks/B3");
            // Relabelling S5 as F(IN) leaves no stream for H(IN), which must then stay empty
            // without an error.
            Node(hetran, "Connections/S5").Value = "F(IN)";
            var converter = new HeatExchangeConverter("Hetran");
            Answering(DialogResult.OK, () => converter.PreConvert(hetran));
            HNode heatx = HNode.Load("library.xml").Child("HEATX");
            // With HOPSET gone from the model, PostConvert must skip that input rather than create
            // it.
            Remove(heatx, "Input/HOPSET");
            converter.PostConvert(heatx);
            Assert.Empty(Streams(heatx, "H(IN)"));
            Assert.Equal(new[] { "S6" }, Streams(heatx, "H(OUT)"));
            Assert.Null(heatx.FindNode("Input/HOPSET"));
            Assert.Equal("b3.edr", Input(heatx, "INPUT_FILE"));
            Assert.Equal(0.5, Input(heatx, "COLD_MAX_DP"));
        }
    }
}
