/*
 * Prints each user tag of the incoming DataSet to the console as "key: value", one line per tag,
 * and produces no output data.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    [ModuleInfo("Alex Sample", "Module checks user tags assigned with a dataSet. Found user tags are printed to console.", IconName="Goofy.ico")]
    [PortInfo("Input dataset", "DataSet instance to be checked. Only Visualisation.DataSet instances have user tags.")]
    class UserTagChecker : Module
    {
        public UserTagChecker()
        {
            AddInPort("Input dataset", typeof(DataSet));
        }

        public override void Execute()
        {
            DataSet input = (DataSet)GetInput("Input dataset");

            // Lines follow the enumeration order of the UserTags keys.
            foreach (string tag in input.UserTags.Keys)
            {
                Console.WriteLine(tag + ": " + input.UserTags[tag].ToString());
            }
        }
    }
}
