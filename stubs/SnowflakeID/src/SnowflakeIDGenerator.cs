// Replacement for the SnowflakeID package (not served): 64-bit Snowflake ids (41-bit ms time, 10-bit machine id, 12-bit sequence).
using System;
using System.Collections.Concurrent;

namespace SnowflakeID
{
    public class SnowflakeIDGenerator
    {
        private static readonly DateTime Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly ConcurrentDictionary<ulong, State> States = new ConcurrentDictionary<ulong, State>();

        private static ulong lastMachineId;

        private readonly ulong machineId;
        private readonly State state;

        private class State
        {
            public long LastTime = -1;
            public ulong Sequence;
        }

        public SnowflakeIDGenerator(ulong machineId)
        {
            this.machineId = machineId & 0x3FF;
            lastMachineId = this.machineId;
            state = States.GetOrAdd(this.machineId, _ => new State());
        }

        public ulong GetCode()
        {
            lock (state)
            {
                long time = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
                if (time < state.LastTime) time = state.LastTime;
                if (time == state.LastTime)
                {
                    state.Sequence = (state.Sequence + 1) & 0xFFF;
                    if (state.Sequence == 0) time = state.LastTime + 1;
                }
                else
                {
                    state.Sequence = 0;
                }
                state.LastTime = time;
                return ((ulong)time << 22) | (machineId << 12) | state.Sequence;
            }
        }

        public static ulong Id => GetCode(lastMachineId);

        public static ulong GetCode(ulong machineId)
        {
            return new SnowflakeIDGenerator(machineId).GetCode();
        }

        public static string GetCodeString(ulong machineId)
        {
            return GetCode(machineId).ToString();
        }
    }
}
