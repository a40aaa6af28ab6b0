using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing
{
	/// <summary>
	/// Fills the licence options and the expiration text from the licence info the component sets as Model.
	/// </summary>
	public partial class LicensingViewModel
	{
		protected override void OnLoadModel()
		{
			base.OnLoadModel();

			m_licenseOptions.Clear();
			if (Model != null)
			{
				foreach (var option in Model.Options)
				{
					m_licenseOptions.Add( new LicenseOption( option.Key, option.Value ) );
				}
				UpdateLicenseExpirationText();
			}
		}
	}
}
