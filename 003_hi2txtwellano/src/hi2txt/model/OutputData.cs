namespace hi2txt.wellano.hi2txt.model
{
	/// <summary>
	/// One child of a description's output element: a table, or a lone field or txt.
	/// </summary>
	public interface OutputData
	{
	}
}
