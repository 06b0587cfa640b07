using NPBehave;

namespace ETHotfix
{
    public static class BehaviourHelper
    {
        /// <summary>
        /// The effect bind places the editor offers; a server shows no popup.
        /// </summary>
        public static readonly PopupValues<int> EffectPlaces = new PopupValues<int>();
    }
}
