// Stand-in for BoneLib: the player's rig and head, which the host sets, and a BoneMenu that keeps
// its pages and elements for the host to list and choose. Nothing is drawn.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public static class Player
    {
        public static PhysicsRig PhysicsRig;
        public static Transform Head;
    }
}

namespace BoneLib.BoneMenu
{
    public class Element
    {
        public string Name;
        // Null for a function.
        public object Value;
        // Takes the chosen value as text.
        public Action<string> Choose;
    }

    public class Page : Element
    {
        public static Page Root;
        public readonly List<Element> Children = new List<Element>();

        public Page CreatePage(string name, Color color)
        {
            var page = new Page { Name = name };
            Children.Add(page);
            return page;
        }

        public void CreateBool(string name, Color color, bool value, Action<bool> callback) =>
            Add(name, value, bool.Parse, callback);

        public void CreateInt(string name, Color color, int increment, int value, int min, int max, Action<int> callback) =>
            Add(name, value, s => Math.Clamp(int.Parse(s), min, max), callback);

        public void CreateFloat(string name, Color color, float increment, float value, float min, float max, Action<float> callback) =>
            Add(name, value, s => Math.Clamp(float.Parse(s), min, max), callback);

        public void CreateFunction(string name, Color color, Action callback) =>
            Add<object>(name, null, s => null, v => callback());

        private void Add<T>(string name, object value, Func<string, T> parse, Action<T> callback)
        {
            var element = new Element { Name = name, Value = value };
            element.Choose = s =>
            {
                T v = parse(s);
                element.Value = v;
                callback(v);
            };
            Children.Add(element);
        }
    }
}
