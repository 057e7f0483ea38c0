using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Collage
{
    // resources generated from the .resx files for easier resource calling and better debugging.
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class StringResources
	{
		private static global::System.Resources.ResourceManager resourceManager;

		private static global::System.Globalization.CultureInfo culture;

		internal StringResources()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					global::System.Resources.ResourceManager manager = new global::System.Resources.ResourceManager("A.cde85556e2ff783eeda82d8886da6a4ae", typeof(StringResources).Assembly);
					resourceManager = manager;
				}
				return resourceManager;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return culture;
			}
			set
			{
				culture = value;
			}
		}
	}
}
