/*
 * A reply with a queued flag and an int named qnow.
 */
using System;

[Serializable]
public class WsPVPQueueData : WsGenericData
{
    public bool queued;
    public int qnow;
}
