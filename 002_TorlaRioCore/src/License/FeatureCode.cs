namespace TorlaRio.Core.License
{
	/// <summary>
	/// <para>A feature code value for use when building a <see cref="DigitalLicense"/>
	/// and related classes. These values must be unique in the <see cref="DigitalLicense"/>.</para>
	/// </summary>
	public struct FeatureCode
	{
		/// <summary>
		/// Code may be null; a default instance also has a null Code.
		/// </summary>
		public FeatureCode(string code) : this()
		{
			this.Code = code;
		}

		public string Code { get; private set; }

		/// <summary>
		/// Equality compares Code with ordinal, case-sensitive string comparison. Equals and
		/// GetHashCode are not overridden, so collections use the default struct equality.
		/// </summary>
		public static bool operator ==(FeatureCode obj1, FeatureCode obj2)
		{
			return obj1.Code == obj2.Code;
		}

		public static bool operator !=(FeatureCode obj1, FeatureCode obj2)
		{
			return obj1.Code != obj2.Code;
		}
	}
}
