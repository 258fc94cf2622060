/*
 * Reads the service's settings from a Config.ini file next to the executable and seeds that file
 * with defaults. Each getter opens the file again, picks a section and key, and returns the raw
 * value. A few getters fall back to a default when the key is missing. AtualizaArquivoConfig
 * creates the file if it is absent, adds every missing section and key, and saves. It has to run
 * before the getters can be relied on: a getter whose section is absent dereferences null.
 */
using Nini.Config;
using NLog;
using System;
using System.IO;
using System.Windows.Forms;

namespace EvteBex
{
    class ConfigHelper
    {
        /// <summary>
        /// The leading backslash supplies the separator, because Application.StartupPath has no
        /// trailing one. For example, C:\App plus \Config.ini gives C:\App\Config.ini.
        /// </summary>
        private const string ConfigFileName = @"\Config.ini";

        /// <summary>
        /// A new IniConfigSource is built on every access, so each getter call re-reads and
        /// re-parses the file. An edit to Config.ini is seen on the next call without a restart,
        /// and nothing is cached between calls.
        /// </summary>
        private static IConfigSource CurrentConfigSource
        {
            get
            {
                // para instalar como serviço precisa que seja o diretório real do executável
                return new IniConfigSource(Application.StartupPath + ConfigFileName);
            }
        }

        /// <summary>
        /// Uses the CoreService logger name, the same one Context&lt;T&gt; logs SQL under.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("CoreService");

        /// <summary>
        /// The directory of EvteBex.exe, where CurrentConfigSource reads Config.ini; AtualizaArquivoConfig
        /// creates the file here.
        /// </summary>
        public static string ServiceDirectory()
        {
            return Application.StartupPath;
        }

        public static string GetConfigIpBD()
        {
            // Configs[...] returns null for a missing section (AtualizaArquivoConfig tests for
            // exactly that), so a getter throws NullReferenceException when its section is absent.
            // A missing key inside a present section gives a null string.
            return CurrentConfigSource.Configs["Banco"].Get("Host");
        }
        public static string GetConfigPortBD()
        {
            return CurrentConfigSource.Configs["Banco"].Get("Port");
        }
        public static string GetConfigNameBD()
        {
            return CurrentConfigSource.Configs["Banco"].Get("Name");
        }
        public static string GetConfigUserBD()
        {
            return CurrentConfigSource.Configs["Banco"].Get("User");
        }
        public static string GetConfigPassBD()
        {
            return CurrentConfigSource.Configs["Banco"].Get("Pass");
        }
        public static int GetConfigIntervalInMinute()
        {
            // Returns 10 only when the key is absent. A file seeded by AtualizaArquivoConfig holds
            // 5, so that is what a freshly created file yields.
            return CurrentConfigSource.Configs["Service"].GetInt("IntervalInMinute", 10);
        }
        public static string GetConfigCnpjSoftwareHouse()
        {
            return CurrentConfigSource.Configs["SoftwareHouse"].Get("Cnpj");
        }
        public static string GetConfigTokenSoftwareHouse()
        {
            return CurrentConfigSource.Configs["SoftwareHouse"].Get("Token");
        }
        public static Boolean GetConfigEnabledReinf()
        {
            // These Service switches are read on every call. EnvioReinfJob checks the Reinf one at
            // each run, so turning it off in the file stops sends from the next run on.
            return CurrentConfigSource.Configs["Service"].GetBoolean("Reinf");
        }
        public static Boolean GetConfigEnabledESocial()
        {
            return CurrentConfigSource.Configs["Service"].GetBoolean("eSocial");
        }
        public static Boolean GetConfigEnabledIntelipost()
        {
            return CurrentConfigSource.Configs["Service"].GetBoolean("Intelipost");
        }
        public static Boolean GetConfigEnabledFullPoints()
        {
            return CurrentConfigSource.Configs["Service"].GetBoolean("FullPoints");
        }
        public static Boolean GetConfigEnabledEdi()
        {
            return CurrentConfigSource.Configs["Service"].GetBoolean("Edi");
        }

        public static string GetConfigUrlIntelipost()
        {
            return CurrentConfigSource.Configs["Intelipost"].Get("Url");
        }
        public static string GetConfigChaveIntelipost()
        {
            return CurrentConfigSource.Configs["Intelipost"].Get("Chave");
        }


        public static string GetConfigUrlOwin()
        {
            // The Owin host and port come back as strings. AtualizaArquivoConfig seeds them as "*"
            // and "50549".
            return CurrentConfigSource.Configs["Owin"].Get("Host");
        }

        public static string GetConfigPortOwin()
        {
            return CurrentConfigSource.Configs["Owin"].Get("Port");
        }

        public static Boolean GetConfigEnabledFullPointsSendPointsTransactions()
        {
            // The FullPoints flags live in their own section, apart from the Service switch of the
            // same name.
            return CurrentConfigSource.Configs["FullPoints"].GetBoolean("SendPointsTransactions");
        }

        public static string GetConfigUrlBaseFullPoints()
        {
            return CurrentConfigSource.Configs["FullPoints"].Get("UrlBase");
        }

        public static string GetConfigTokenFullPoints()
        {
            return CurrentConfigSource.Configs["FullPoints"].Get("Token");
        }

        public static Boolean GetConfigEnabledFullPointsImportNewAccounts()
        {
            return CurrentConfigSource.Configs["FullPoints"].GetBoolean("ImportNewAccounts");
        }

        public static string GetDirectoryEsquemaReinf()
        {
            // The Reinf directories are read once per company when spdReinf builds its clients.
            return CurrentConfigSource.Configs["Reinf"].Get("DirectoryEsquema");
        }
        public static string GetDirectoryTemplateReinf()
        {
            return CurrentConfigSource.Configs["Reinf"].Get("DirectoryTemplate");
        }
        public static string GetDirectoryEsquemaESocial()
        {
            return CurrentConfigSource.Configs["ESocial"].Get("DirectoryEsquema");
        }
        public static string GetDirectoryTemplateESocial()
        {
            return CurrentConfigSource.Configs["ESocial"].Get("DirectoryTemplate");
        }

        public static string GetConfigNomeImpressora()
        {
            // Falls back to the same printer name AtualizaArquivoConfig writes, so a missing Nome
            // and a seeded one give the same result.
            return CurrentConfigSource.Configs["Impressora"].Get("Nome","Impressora Padrão");
        }
        /**Metodo utilizado para criar o primeiro arquivo Config */
        public static void AtualizaArquivoConfig()
        {
            
            // criar o arquivo Config sem ser no run from solution
            var fileLocation = Path.GetFullPath(Path.Combine(ServiceDirectory(), "Config.ini"));

            // Logs the resolved absolute path, which is where the file will be created or updated.
            logger.Info("Arquivo de configuração no diretório " + fileLocation + ".");

            // An existing file is left as it is, so values already set by hand survive.
            if (!File.Exists(fileLocation))
            {
                // The stream from File.Create is disposed at once, so the handle is closed before
                // IniConfigSource opens the same path. The result is an empty file with no
                // sections.
                using (File.Create(fileLocation)) { }
            }

            // Loads whatever the file already holds, so the checks below only fill gaps.
            IConfigSource source = new IniConfigSource(fileLocation);

            IConfig systemConfig;

            // Each block follows the same steps: fetch the section, add it if it is absent, then
            // set each key only when Get returns null. Keys already present, even with empty
            // values, are never overwritten, so calling this again changes nothing but rewrites
            // the file.
            systemConfig = source.Configs["Banco"];
            if (systemConfig == null) systemConfig = source.AddConfig("Banco");
            if (systemConfig.Get("Host") == null) systemConfig.Set("Host", ".");
            if (systemConfig.Get("Name") == null) systemConfig.Set("Name", "NAME_BANCO");
            if (systemConfig.Get("User") == null) systemConfig.Set("User", "NAME_USER");
            if (systemConfig.Get("Pass") == null) systemConfig.Set("Pass", "PASSWORD_USER");

            systemConfig = source.Configs["Service"];
            if (systemConfig == null) systemConfig = source.AddConfig("Service");
            // This seeded 5 is what GetConfigIntervalInMinute returns for a new file, not its
            // fallback of 10.
            if (systemConfig.Get("IntervalInMinute") == null) systemConfig.Set("IntervalInMinute", "5");
            if (systemConfig.Get("eSocial") == null) systemConfig.Set("eSocial", false);
            if (systemConfig.Get("Reinf") == null) systemConfig.Set("Reinf", false);
            if (systemConfig.Get("Intelipost") == null) systemConfig.Set("Intelipost", false);
            if (systemConfig.Get("FullPoints") == null) systemConfig.Set("FullPoints", false);
            if (systemConfig.Get("Reinf") == null) systemConfig.Set("Reinf", false);
            if (systemConfig.Get("ESocial") == null) systemConfig.Set("ESocial", false);
            if (systemConfig.Get("Edi") == null) systemConfig.Set("Edi", false);
            if (systemConfig.Get("Impressora") == null) systemConfig.Set("Impressora", false);

            systemConfig = source.Configs["SoftwareHouse"];
            if (systemConfig == null) systemConfig = source.AddConfig("SoftwareHouse");
            // Every Reinf client spdReinf builds is configured with this CNPJ and token.
            if (systemConfig.Get("Token") == null) systemConfig.Set("Token", "YOUR_SOFTWARE_HOUSE_TOKEN");
            if (systemConfig.Get("Cnpj") == null) systemConfig.Set("Cnpj", "00000000000");

            systemConfig = source.Configs["Intelipost"];
            if (systemConfig == null) systemConfig = source.AddConfig("Intelipost");
            if (systemConfig.Get("Url") == null) systemConfig.Set("Url", "https://api.intelipost.com.br/api/v1/");
            // An empty Chave is still a present value, not null, so later runs keep it empty
            // rather than re-seeding it.
            if (systemConfig.Get("Chave") == null) systemConfig.Set("Chave", "");

            systemConfig = source.Configs["FullPoints"];
            if (systemConfig == null) systemConfig = source.AddConfig("FullPoints");
            if (systemConfig.Get("UrlBase") == null) systemConfig.Set("UrlBase", "https://portal.example:9191/api/ExecuteCustomAction/ExecuteAction");
            if (systemConfig.Get("Token") == null) systemConfig.Set("Token", "00000000-0000-0000-0000-000000000000");
            if (systemConfig.Get("SendPointsTransactions") == null) systemConfig.Set("SendPointsTransactions", false);
            if (systemConfig.Get("ImportNewAccounts") == null) systemConfig.Set("ImportNewAccounts", false);

            systemConfig = source.Configs["Owin"];
            if (systemConfig == null) systemConfig = source.AddConfig("Owin");
            if (systemConfig.Get("Host") == null) systemConfig.Set("Host", "*");
            if (systemConfig.Get("Port") == null) systemConfig.Set("Port", "50549");

            systemConfig = source.Configs["Reinf"];
            if (systemConfig == null) systemConfig = source.AddConfig("Reinf");
            // spdReinf points every company's client at these schema and template directories.
            if (systemConfig.Get("DirectoryEsquema") == null) systemConfig.Set("DirectoryEsquema", @"C:\Program Files\TecnoSpeed\Reinf\Arquivos\Esquemas");
            if (systemConfig.Get("DirectoryTemplate") == null) systemConfig.Set("DirectoryTemplate", @"C:\Program Files\TecnoSpeed\Reinf\Arquivos\Templates");

            systemConfig = source.Configs["ESocial"];
            if (systemConfig == null) systemConfig = source.AddConfig("ESocial");
            if (systemConfig.Get("DirectoryEsquema") == null) systemConfig.Set("DirectoryEsquema", @"C:\Program Files\TecnoSpeed\ESocial\Arquivos\Esquemas");
            if (systemConfig.Get("DirectoryTemplate") == null) systemConfig.Set("DirectoryTemplate", @"C:\Program Files\TecnoSpeed\ESocial\Arquivos\Templates");

            systemConfig = source.Configs["Impressora"];
            if (systemConfig == null) systemConfig = source.AddConfig("Impressora");
            // Same value as the fallback in GetConfigNomeImpressora.
            if (systemConfig.Get("Nome") == null) systemConfig.Set("Nome", "Impressora Padrão");

            // Nothing above reaches disk until this call, which writes every section, including
            // the defaults just added.
            source.Save();
        }
    }
}
