/*
 * An extension device whose page comes from the UI definition XML embedded beside
 * ExtensionSolution ("UiDefinition.xml"). The UI is built once, then OnUICreated runs; BindToUI
 * binds it to the device properties and then OnUIBound runs.
 */
using System.IO;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace Janus.ExtensionUI
{
	public abstract class EUIExtensionDevice : AExtensionDevice, IEUIExtension
	{
		private const string UI_DEFINITION = "UiDefinition.xml";
		private EUIDefinition _uiDefinition;

		protected EUIExtensionDevice() : base()
		{
		}

		protected abstract void OnUICreated(EUIDefinition ui);

		protected abstract void OnUIBound(EUIDefinition ui);

		private void createUI()
		{
			string xml;
			using (Stream stream = typeof(EUIExtensionDevice).Assembly.GetManifestResourceStream(UI_DEFINITION))
			using (StreamReader reader = new StreamReader(stream))
			{
				xml = reader.ReadToEnd();
			}
			_uiDefinition = _EUIDefinition.BuildFromXML(this, xml).uiObj;
			OnUICreated(_uiDefinition);
		}

		public void BindToUI()
		{
			if (_uiDefinition == null)
			{
				createUI();
			}
			_uiDefinition.DefinitionBuilder.Bind();
			OnUIBound(_uiDefinition);
		}
	}
}
