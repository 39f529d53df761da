namespace MCXSimulator
{
    // Values pass to and from NVMDebugDLL as plain ints; the code names no member.
    public enum AppStatusEvent : int
    {
    }

    public enum MemoryType : int
    {
    }

    public enum RunMode : int
    {
    }
}
