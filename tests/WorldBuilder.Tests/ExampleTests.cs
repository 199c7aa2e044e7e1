/*
 * Runs the program's Main on a reset engine with console output captured. It then checks the
 * printed object tree and the light intensity trace: 0.2 before the press, 1 at the click and 0 a
 * frame later.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace WorldBuilder.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void TheExampleStartsAndTheClickReachesTheLight()
        {
            // Main builds its scene in the shared engine state, so that state is cleared first.
            Engine.Reset();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main();
            }
            finally
            {
                Console.SetOut(console);
            }

            string printed = output.ToString();
            Assert.Contains("Root", printed);
            Assert.Contains("--Lamp (GUID: ", printed);
            Assert.Contains("--Switch (GUID: ", printed);
            Assert.Contains("Light intensity before the press: 0.2", printed);
            Assert.Contains("Click" + Environment.NewLine, printed);
            Assert.Contains("light intensity 1", printed);
            Assert.Contains("A frame after the click: light intensity 0", printed);
        }
    }
}
