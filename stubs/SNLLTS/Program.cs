// Stand-in for the SNLLTS client: prints its name and the arguments it was started with, then exits.
using System;

namespace SNLLTS
{
    static class Program
    {
        /// <summary>
        /// 打印名称与启动参数
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("SNLLTS started with: " + string.Join(" ", args));
        }
    }
}
