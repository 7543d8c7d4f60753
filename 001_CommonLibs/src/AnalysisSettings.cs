/*
 * Holds three integer analysis settings: LevelDA, LevelST and ParamAge.
 */
namespace CommonLibs
{
    public class AnalysisSettings
    {
        public int LevelDA { get; set; }
        public int LevelST { get; set; }
        public int ParamAge { get; set; }
    }
}
