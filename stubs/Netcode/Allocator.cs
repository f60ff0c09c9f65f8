// Stand-in for Unity.Collections' Allocator (Unity's native-memory allocator choice): the buffers here are managed arrays.
namespace Unity.Collections;

public enum Allocator { Temp }
