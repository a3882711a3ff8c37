namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// What a window that hosts the LayerManagerControl (palette, modal dialog, ribbon) offers it.
	/// </summary>
	public interface ILayerManagerControlHost
	{
		LayerManagerControl.Flavor Flavor { get; }
		string ConfigSectionName { get; }
		void Persistence(bool bSave);
		bool KeepFocus { set; }
		bool Visible { get; set; }
	}
}
