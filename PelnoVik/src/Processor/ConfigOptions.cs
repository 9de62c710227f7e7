/*
 * Declares the settings for two configuration domains, Brilavel and QuotePlus, on top of the
 * inherited Debug domain. Each field's ConfigurationAnnotation gives its value type, default,
 * label and description.
 */
using System;
using PelnoVik.Tools.Annotations;

namespace PelnoVik.Processor
{
    [AnnotationClass("Multiple Quote Package to Brilavel", "For all quote packages (PPG, AQ) using similar processes.", true)]
    public class ConfigOptions : Tools.BaseConfigOptions
    {
        [DomainAnnotation]
        public class Brilavel
        {
            /// <summary>
            /// The OptionAnnotation entries list four candidate server URLs, and the default given
            /// in ConfigurationAnnotation is one of them.
            /// </summary>
            [OptionAnnotation("http://server1.example/SoapServer/soapserver.php")]
            [OptionAnnotation("http://sandbox1.example/SoapServer/soapserver.php")]
            [OptionAnnotation("http://soap1.example/SoapServer/soapserver.php")]
            [OptionAnnotation("https://www.service.example/SoapServer/soapserver.php")]
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.URL, "http://soap1.example/SoapServer/soapserver.php", "BrilaVel Server URL", "Holds the Url of the soap server.")]
            public string soapUrl = null;

            /// <summary>
            /// Defaults to 10.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Number, 10, "Max Images", "Max Images to Upload to Brilavel.")]
            public int maxImages;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "", true, "Client Hash", "The client hashes to process.")]
            public string clientHash;
        }

        [DomainAnnotation]
        public class QuotePlus
        {

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Directory, "", "User.ddf Path", "The Path to user.ddf to be checked")]
            public string path = null;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Directory, "", "User.ddf Hash", "The hash of the user.ddf to be checked against")]
            public string hash = null;
        }
    }
}
