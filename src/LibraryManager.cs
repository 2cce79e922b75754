using System;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The instrument libraries of the Layouter: the Instrument Selector lists their elements and layouts create their
    /// instruments from them. Registered as the <see cref="ILibraryManager"/> service.
    /// </summary>
    internal sealed class LibraryManager : ILibraryManager
    {
        /// <summary>
        /// Only Initialize fills this list. Libraries hands out a new array on each call, so
        /// callers cannot add or remove libraries through it.
        /// </summary>
        private readonly List<ILibrary> libraries = new List<ILibrary>();

        /// <summary>
        /// Gets the loaded libraries.
        /// </summary>
        public ILibrary[] Libraries => libraries.ToArray();

        /// <summary>
        /// Gets the folder of the application the libraries were loaded for.
        /// </summary>
        public string ApplicationPath { get; private set; } = string.Empty;

        /// <summary>
        /// Loads the instrument libraries: the standard library of the instrument library.
        /// </summary>
        /// <param name="applicationPath">The path of the application's executable.</param>
        /// <param name="serviceProvider">The services of the application.</param>
        public void Initialize(string applicationPath, IServiceProvider serviceProvider)
        {
            // A null path becomes an empty string, so ApplicationPath is never null.
            ApplicationPath = applicationPath ?? string.Empty;
            // The list is cleared first, so a repeated Initialize replaces the libraries instead
            // of appending. Afterwards exactly one library is loaded.
            libraries.Clear();
            libraries.Add(InstrumentLibrary.CreateStandard());
        }
    }
}
