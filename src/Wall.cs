using UnityEngine;
using Larva;

namespace DragonPop
{
    /// <summary>
    /// What a bubble hits at the sides and top of the board; it registers with the WallSystem.
    /// </summary>
    public class Wall : MessageBehaviour
    {
        [Inject]
        public WallSystem System { get; set; }

        public override void Setup()
        {
            base.Setup();

            if (System != null)
            {
                System.RegisterComponent(this);
            }
        }

        public override void OnDestroy()
        {
            if (System != null)
            {
                System.UnregisterComponent(this);
            }
            base.OnDestroy();
        }
    }

    /// <summary>
    /// A wall inside the board, removed when the level is won.
    /// </summary>
    public class FloatingWall : Wall
    {
    }

    /// <summary>
    /// The floor under the board; a bubble that touches it pops.
    /// </summary>
    public class Floor : MonoBehaviour
    {
    }
}
