using System;

namespace privolio.UpdateSystem
{
    public class ApplicationSoftwarePackage
    {
        public ApplicationSoftwarePackage() { Size = 0; }

        /// <summary>
        /// Ścieżka pakietu
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Wersja pakietu
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Suma kontrola pakietu
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// Wielkość pakietu
        /// </summary>
        public int Size { get; set; }
    }
}
