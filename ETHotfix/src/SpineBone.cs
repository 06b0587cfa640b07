namespace ETHotfix
{
    /// <summary>
    /// Plain stand-in for the view's animated model (a renderer part): a logic field makes none.
    /// It keeps what it is told to play; no clip runs, so none ends.
    /// </summary>
    public class SpineBone
    {
        public string Anim;
        public bool IsLoop;

        public void Play(string anim, float speed = 1, System.Action callback = null, bool isLoop = false)
        {
            this.Anim = anim;
            this.IsLoop = isLoop;
        }

        /// <summary>
        /// The length of a clip; the logic side knows none.
        /// </summary>
        public float GetAnimTime(string anim)
        {
            return 0;
        }
    }
}
