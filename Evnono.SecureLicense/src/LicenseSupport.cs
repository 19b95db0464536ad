namespace Evnono.SecureLicense
{
	/// <summary>
	/// Class that provides Company+Product Information
	/// </summary>
	public class LicenseSupport
	{
		/// <summary>
		/// Company Name
		/// </summary>
		private string _CompanyName = string.Empty;
		/// <summary>
		/// Company Url
		/// </summary>
		private string _CompanyUrl = string.Empty;
		/// <summary>
		/// Product Name
		/// </summary>
		private string _ProductName = string.Empty;
		/// <summary>
		/// Product Url
		/// </summary>
		private string _ProductUrl = string.Empty;
		/// <summary>
		/// Company Email Address
		/// </summary>
		private string _Email = string.Empty;
		/// <summary>
		/// Company Phone Number
		/// </summary>
		private string _Phone = string.Empty;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public LicenseSupport()
		{
		}

		/// <summary>
		/// Company Name
		/// </summary>
		public string CompanyName
		{
			get{ return _CompanyName;}
			// No validation; null is stored as given, though every field starts as an empty
			// string.
			set{ _CompanyName = value;}
		}
		/// <summary>
		/// Company Url
		/// </summary>
		public string CompanyUrl
		{
			get{ return _CompanyUrl;}
			set{ _CompanyUrl = value;}
		}
		/// <summary>
		/// Product Name
		/// </summary>
		public string ProductName
		{
			get{ return _ProductName;}
			set{ _ProductName = value;}
		}
		/// <summary>
		/// Product Url
		/// </summary>
		public string ProductUrl
		{
			get{ return _ProductUrl;}
			set{ _ProductUrl = value;}
		}
		/// <summary>
		/// Company Email Address
		/// </summary>
		public string Email
		{
			get{ return _Email;}
			// Like the other fields, this is plain data with no format check.
			set{ _Email = value;}
		}
		/// <summary>
		/// Company Phone Number
		/// </summary>
		public string Phone
		{
			get{ return _Phone;}
			set{ _Phone = value;}
		}
	}
}
