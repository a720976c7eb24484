// Stand-in for UnityEngine (Unity engine), written for this project: the exception the engine throws for misuse (e.g. an undefined tag).
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
