using IniParser.Model;
using IniParser.Model.Configuration;

namespace telveTor.INIParser
{
    /// <summary>
    /// Interface para poder implemetnar una clase personalizada que convierta los datos en formato ini a string
    /// </summary>
    public interface IIniDataFormatter
    {
        /// <summary>
        /// Produces the textual INI form of the given data, following the Configuration settings.
        /// </summary>
        string IniDataToString(IniData iniData);

        /// <summary>
        /// Parser settings that control how the output text is laid out.
        /// </summary>
        IniParserConfiguration Configuration { get; set; }
    }
}
