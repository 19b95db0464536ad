using System.Text;

namespace Evnono.SecureLicense
{
	/// <summary>
	/// Class which lets us override the encoding type which normally would be
	/// UTF-16.
	/// </summary>
	class StringWriterWithEncoding : System.IO.StringWriter
	{
		/// <summary>
		/// Encoding we should use 
		/// </summary>
		private Encoding _encoding;

		/// <summary>
		/// Constructor requiring an encoding type
		/// </summary>
		/// <param name="sb">StringBuilder to populate</param>
		/// <param name="encoding">Encoding type to use</param>
		public StringWriterWithEncoding(System.Text.StringBuilder sb, Encoding encoding) : base(sb)
		{
			// Only the reported encoding changes; the text is still kept in the StringBuilder as
			// .NET strings.
			this._encoding = encoding;
		}

		/// <summary>
		/// Return the encoding type
		/// </summary>
		public override Encoding Encoding {
			get {
				// An XmlWriter over this writer writes this encoding in its declaration instead of
				// UTF-16.
				return this._encoding;
			}
		}
	}
}
