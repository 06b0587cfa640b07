/*
 * Hooks CupMatchComponent into the object system, so that its own Awake runs when the component is
 * awoken.
 */
using ETModel;

namespace ETHotfix
{
    [ObjectSystem]
    public class CupMatchComponentAwakeSystem : AwakeSystem<CupMatchComponent>
    {
        public override void Awake(CupMatchComponent self)
        {
            self.Awake();
        }
    }
}
