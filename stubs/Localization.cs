// Stand-in for the host's localization texts (not the host's code): plain English texts for the
// dialogs and the description that the converters show.
namespace AspenTech.AspenPlus.Localization
{
    public static class WpfMMDialogResources
    {
        public const string ConvertTo_Title = "Convert To";
        public const string ConvertTo_This = "Converts the";
        public const string ConvertTo_ConverTo = "block into a";
        public const string ConvertTo_Model = "model.";
        public const string ConvertTo_Node = "The block to convert is not available.";
        public const string ConvertTo_Heat_Duty = "The block has no calculated heat duty: run it before converting it.";
        public const string ConvertTo_wrongUtility = "The block's utility is not flash based, so the block cannot be converted.";
        public const string ConvertTo_bothHot = "The block's stream and its utility are both on the hot side.";
        public const string ConvertTo_bothCold = "The block's stream and its utility are both on the cold side.";
        public const string ConvertTo_Multip_Feeds = "A block with more than one feed stream cannot be converted.";
        public const string ConvertTo_Heat_Stream = "The heat streams of this block will not be connected to the new block. Go on?";
        public const string ConvertTo_CannotBeConverted = "The block cannot be converted.";
        public const string ConvertTo_Mixer_Stream = "A block with a stream on a heat or work port cannot be converted.";
        public const string ConvertTo_Input_Incomplete = "The block's input is incomplete, so it cannot be converted.";
        public const string ConvertTo_WorkStream = "A block connected to a work stream cannot be converted.";
    }
}
