namespace RenlaNor.Objects {

	/// <summary>
	/// 项目类型描述。
	/// </summary>
	public class ItemTypeDesc {
		/// <summary>
		/// 类型名称。
		/// </summary>
		public string TypeName;
		/// <summary>
		/// 类型图标文件名称。
		/// </summary>
		public string IconFile;
	}
}
