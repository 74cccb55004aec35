// Stand-in for the MelonLoader mod loader: what the mod and the example host call, no loader.
using System;

namespace MelonLoader
{
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }
    }

    public abstract class MelonMod
    {
        // Given by the loader before the mod starts.
        public MelonLogger.Instance LoggerInstance;

        public virtual void OnInitializeMelon() { }

        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }

        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
        }
    }
}
