/*
 * Reads the configuration, then has one upgrade loader run its latest updater, fetch the latest
 * processor assembly and run that assembly.
 */
using PelnoVik;
using PelnoVik.Tools;
using System.Reflection;

namespace BrilaVelProcessorDebug
{
    class Program
    {
        static void Main(string[] args)
        {
            Config.read();

            BrilaVelUpgradeLoader upgradeLoader = new BrilaVelUpgradeLoader();
            upgradeLoader.runLatestUpdater();
            Assembly processorAssembly = upgradeLoader.getLatestProcessor();
            upgradeLoader.runLatestProcessor(processorAssembly);
        }
    }
}
