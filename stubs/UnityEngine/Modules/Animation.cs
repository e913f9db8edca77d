// Stand-in for Unity's Animator and ParticleSystem: parameters and play state are kept; nothing animates or emits.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, object> values;

        Dictionary<string, object> parameters => values ??= new Dictionary<string, object>();

        // A trigger is a bool parameter that stays set until reset (there is no state machine to consume it).
        public void SetTrigger(string name) => parameters[name] = true;

        internal IEnumerable<string> Triggers => parameters.Keys;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        // Like Unity, Play and Stop reach the particle systems below this one too unless told otherwise.
        public void Play(bool withChildren = true)
        {
            foreach (var system in Targets(withChildren)) system.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Targets(withChildren)) system.isPlaying = false;
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}

namespace UnityStub
{
    // Stub-only: what the headless Animator keeps, for the player to show.
    public static class Animators
    {
        public static IEnumerable<string> Triggers(UnityEngine.Animator animator) => animator.Triggers;
    }
}
