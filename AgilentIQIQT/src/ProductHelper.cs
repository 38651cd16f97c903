using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Agilent.IQ.IQTHelper;
using Agilent.IQ.IQT.Properties;

namespace Agilent.IQ.IQT
{
    /// <summary>
    /// Finds the installed products and their reference files under the application base path.
    /// </summary>
    public static class ProductHelper
    {
        /// <summary>
        /// The install root: the parent of the folder the program runs from.
        /// </summary>
        public static string AppBasePath
        {
            get { return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName; }
        }

        /// <summary>
        /// Returns the product folder name of a config file: "...\config_X.ini" gives "X".
        /// </summary>
        internal static string GetFolderNameBasedOnConfig(string configFile)
        {
            string name = Path.GetFileNameWithoutExtension(configFile);
            if (name.StartsWith("config_", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring("config_".Length);
            }
            return name;
        }

        /// <summary>
        /// True when the config file names a product; productName is that name.
        /// </summary>
        internal static bool ProductInstalled(string configFile, out string productName)
        {
            productName = INI.ReadINISection("Product", "Name", configFile);
            return productName != "NotInstalled";
        }

        /// <summary>
        /// Returns the reference files listed under [ReferenceFiles] of a config file (isConfig true), or the
        /// reference files lying in a product folder (isConfig false).
        /// </summary>
        internal static List<ReferenceFile> GetReferenceFiles(string path, bool isConfig)
        {
            List<string> fileNames = new List<string>();
            if (isConfig)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                string name;
                for (int i = 1; (name = INI.ReadINISection("ReferenceFiles", i.ToString(), path)) != "NotInstalled"; i++)
                {
                    fileNames.Add(Path.Combine(folder, name));
                }
            }
            else
            {
                fileNames.AddRange(Directory.GetFiles(Path.GetFullPath(path), "*.xml"));
                fileNames.Sort(StringComparer.OrdinalIgnoreCase);
            }

            List<ReferenceFile> refFiles = new List<ReferenceFile>();
            foreach (string fileName in fileNames)
            {
                try
                {
                    string type = XmlHelper.GetNodeInnerText(fileName, "Type");
                    // A file without a known Type is no reference file.
                    if (type != null && Enum.IsDefined(typeof(ReferenceFileType), type))
                    {
                        refFiles.Add(new ReferenceFile(fileName, (ReferenceFileType)Enum.Parse(typeof(ReferenceFileType), type),
                            XmlHelper.GetNodeInnerText(fileName, "Id"), XmlHelper.GetNodeInnerText(fileName, "Description")));
                    }
                }
                catch (XmlException)
                {
                }
                catch (IOException)
                {
                }
            }
            return refFiles;
        }

        /// <summary>
        /// Returns every installed product: those of IQConfigFiles\config_*.ini first, then the product folders of
        /// IQProducts; Product.NewInstance lets a config file take precedence over a folder with the same name.
        /// </summary>
        public static Product[] GetInstalledProducts()
        {
            List<string> names = new List<string>();
            string configFolder = Path.Combine(AppBasePath, "IQConfigFiles");
            string productsFolder = Path.Combine(AppBasePath, "IQProducts");

            if (Directory.Exists(configFolder))
            {
                string[] configFiles = Directory.GetFiles(configFolder, "config_*.ini");
                Array.Sort(configFiles, StringComparer.OrdinalIgnoreCase);
                names.AddRange(configFiles.Select(GetFolderNameBasedOnConfig));
            }

            if (Directory.Exists(productsFolder))
            {
                string[] productFolders = Directory.GetDirectories(productsFolder);
                Array.Sort(productFolders, StringComparer.OrdinalIgnoreCase);
                names.AddRange(productFolders.Select(Path.GetFileName));
            }

            List<Product> products = new List<Product>();
            foreach (string name in names.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    products.Add(Product.NewInstance(name));
                }
                catch (ProductNotFoundException)
                {
                }
            }

            if (products.Count == 0)
            {
                throw new ProductNotFoundException(AppBasePath, Resources.MissingProductDir);
            }
            return products.ToArray();
        }
    }
}
