using System;

namespace GARLELIO
{
    public static class Program
    {
        public static int Main(string[] args) => new Commands(Console.Out).Run(args);
    }
}
