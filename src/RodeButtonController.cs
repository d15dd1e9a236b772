namespace meldario
{
    /// <summary>
    /// A level pack button: a skin button on the "guanzi" keys. The current pack is the board's
    /// background mask.
    /// </summary>
    public class RodeButtonController : HuanButtonController
    {
        protected override string key => "guanzi";
    }
}
