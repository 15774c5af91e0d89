// Stand-in for the modding library's asset loader (AssetManagement): opens the game's content to the library.
using Landfall.TABS;

namespace AssetManagement
{
    public static class AssetImporter
    {
        // The library's look-ups find nothing until Initialize has run.
        internal static bool Initialized;

        public static void Initialize()
        {
            // Touching the content builds it once.
            Initialized = GameContent.Units.Count > 0;
        }
    }
}
