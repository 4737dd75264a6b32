/*
 * Chooses a terminal driver by manufacturer name. Only "PAX", in any letter case, is supported,
 * and any other name, null included, throws NotSupportedException.
 */
using System;

namespace telviRo.Terminals
{
    /// <summary>
    /// 终端工厂
    /// </summary>
    public class Terminal
    {
        public PaxTerminal GetTerminal(string manufacturer)
        {
            switch (manufacturer?.ToUpperInvariant())
            {
                case "PAX":
                    return new PaxTerminal();
                default:
                    throw new NotSupportedException($"Terminal manufacturer {manufacturer} not supported");
            }
        }
    }
}
