using System.Collections.Generic;

namespace NASB_Nitro.Utils
{
    /// <summary>
    /// Fixed names and tuning values shared by the plugin's managers and patches.
    /// </summary>
    internal static class Consts
    {
        // Folder under NASBNitro holding one folder per character id, and the two files read from each.
        public const string charData = "CharData";
        public const string CHARDATA_FILENAME = "chardata.yaml";
        public const string MOVESETDATA_FILENAME = "moveset.txt";

        // A state layer of this name is replaced by the moveset in the character folder of the same name.
        public const string TEST_MOVESET = "TEST_MOVESET";

        // Characters that get the GunZ dash custom calls and jumps.
        public static readonly List<string> CHARS_WITH_GUNZ_DASH = new List<string> { "gunz" };

        // Built-in attack prop overrides: character id -> attack prop id -> field -> value.
        public static readonly Dictionary<string, Dictionary<string, Dictionary<string, float>>> exceptions = new Dictionary<string, Dictionary<string, Dictionary<string, float>>>();

        // In the air the dash's vertical velocity is gravity divided by this.
        public const float GUNZ_DASH_GRAVITY = 10f;

        // Distance an asdi_ call moves the fighter; sdi_ calls move half of it.
        public const float SDI_AMOUNT = 1f;

        // Frames of buffered input the checks look back over.
        public const int INPUT_ASSIST = 3;
    }
}
