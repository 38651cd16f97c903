namespace Agilent.IQ.IQTHelper
{
	/// <summary>
	/// Stores info about one reference file.
	/// </summary>
	public class ReferenceFile
	{
		/// <summary>
		/// Fields are set only by the constructors and exposed read-only, so an instance never
		/// changes after creation.
		/// </summary>
		private string fileName;
		private ReferenceFileType fileType;
		private string description;
		private string id;

		/// <summary>
		/// Initializes an instance of <see cref="ReferenceFile"/> with a specified name, type, id, and description.
		/// </summary>
		/// <param name="fileName">The name of the file.</param>
		/// <param name="fileType">The file type.</param>
		/// <param name="id">The ID.</param>
		/// <param name="desc">The description.</param>
		public ReferenceFile(string fileName, ReferenceFileType fileType, string id, string desc) : this(fileName, fileType)
		{
			this.id = id;
			this.description = desc;
		}

		/// <summary>
		/// Initializes an instance of <see cref="ReferenceFile"/> with a specified name.
		/// </summary>
		/// <param name="fileName">The name of the file.</param>
		public ReferenceFile(string fileName) : this(fileName, ReferenceFileType.Base)
		{
		}

		private ReferenceFile(string fileName, ReferenceFileType fileType)
		{
			this.fileName = fileName;
			this.fileType = fileType;
		}


        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceFile"/> class.
        /// </summary>
        private ReferenceFile()
        {
        }

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		/// <summary>
		/// Gets the type of the file.
		/// </summary>
		/// <value>The type of the file.</value>
		public ReferenceFileType FileType
		{
			get
			{
				return this.fileType;
			}
		}

		/// <summary>
		/// Gets the ID of the file.
		/// </summary>
		/// <value>The ID</value>
		public string Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// Gets the description of the file.
		/// </summary>
		/// <value>The description</value>
		public string Description
		{
			get
			{
				return this.description;
			}
		}
	}
}
