// Stand-in for the game, which can't be had here. It declares the enums and the attribute that the
// launcher reads by reflection, and shows the arguments a launch passed to it.
using System;
using System.ComponentModel;

namespace Paris
{
    /// <summary>
    /// Switches shown by the launcher as check boxes and passed as -name, lower-cased.
    /// </summary>
    public enum ParamFlag
    {
        [Description("Starts the game in full screen")]
        Fullscreen,
        NoSound,
        [Browsable(false)]
        Debug
    }

    /// <summary>
    /// Names the enum whose members are the values of one option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParamOptionsAttribute : Attribute
    {
        public ParamOptionsAttribute(Type optionType)
        {
            OptionType = optionType;
        }

        public Type OptionType { get; }
    }

    public enum Quality
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Options shown by the launcher as drop-downs and passed as -Name=Value.
    /// </summary>
    public enum ParamOptions
    {
        [Description("Rendering quality")]
        [ParamOptions(typeof(Quality))]
        Quality,
        Language
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(string.Join(" ", args));
            Console.ReadLine();
        }
    }
}
