/*
 * Runs each standard-input line as an IKun API call and prints the result until input ends.
 */
using System;
using IKunScriptLibrary;

namespace IKunScriptConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(IKunAPI.RunAPI(line).result);
            }
        }
    }
}
