using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
internal sealed class Resources
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal Resources()
	{
	}

	internal static ResourceManager GetResourceManager()
	{
		if (resourceMan == null)
		{
			ResourceManager resourceManager = new ResourceManager(StringDecryptor.Decrypt(160628404), typeof(Resources).Assembly);
			resourceMan = resourceManager;
		}
		return resourceMan;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		resourceCulture = value;
	}
}
