namespace Telrarel.ALROLIA.PWizXML {
	/// <summary>
	/// Plain value record with auto-properties only; a default instance holds null in every field,
	/// and copies are independent because it is a struct.
	/// </summary>
	public struct PackageIdentity {
		#region Constructor
		#endregion

		#region Property
		/// <summary>
		/// <para>Exact Japanese: CVのID</para>
		/// <para>Exact English: ID of CV</para>
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// <para>Exact Japanese: CVのURI</para>
		/// <para>Exact English: URI of CV</para>
		/// </summary>
		public string URI { get; set; }

		/// <summary>
		/// <para>Exact Japanese: CVのフルネーム</para>
		/// <para>Exact English: Full name of CV</para>
		/// </summary>
		public string FullName { get; set; }

		/// <summary>
		/// <para>Exact Japanese: CVのバージョン番号</para>
		/// <para>Exact English: Version number of CV</para>
		/// </summary>
		public string Version { get; set; }
		#endregion

		#region Method
		#endregion
	}
}
