/*
 * Builds serial settings from the arguments: the port name, a baud rate of 9600 by default, no
 * parity, 8 data bits and one stop bit. It then picks a scale class by name, prints one reading
 * and exits the scale.
 */
using System;
using System.Threading;

namespace WeightScaleService.Example
{
    // Reads the weight once from a scale: dotnet run -- <Cas|WeightScale|Magellan|MagellanCMPT> <port> [rate]
    public static class Program
    {
        public static void Main(string[] args)
        {
            var com = new WeightScaleComModel { Name = args[1], Rate = args.Length > 2 ? args[2] : "9600", Parity = "None", DataBits = "8", StopBits = "One" };
            IWeightScale scale;
            switch (args[0])
            {
                case "Cas": scale = new Cas(com); break;
                case "Magellan": scale = new Magellan(com); break;
                case "MagellanCMPT": scale = new MagellanCMPT(com); break;
                // Any name not listed, including "WeightScale", selects WeightScale.
                default: scale = new WeightScale(com); break;
            }

            Thread.Sleep(1000);
            Console.WriteLine("Weight: " + scale.GetWeight());
            scale.Exit();
        }
    }
}
