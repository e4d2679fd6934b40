using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
sealed class ImageResources
{
	static ResourceManager resourceManager;
	static CultureInfo resourceCulture;
	internal ImageResources()
	{
	}
	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceManager, null))
		{
			resourceManager = new ResourceManager(StringDecryptor.DecodeString(-1095771208), typeof(ImageResources).Assembly);
		}
		return resourceManager;
	}
	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}
	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}
	internal static Bitmap GetBitmapOne()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringDecryptor.DecodeString(-1095771186), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
	internal static Bitmap GetBitmapTwo()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringDecryptor.DecodeString(-1095771150), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
	internal static Bitmap GetBitmapThree()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringDecryptor.DecodeString(-1095771162), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
	internal static Bitmap GetBitmapFour()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringDecryptor.DecodeString(-1095771159), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
	internal static Bitmap GetBitmapFive()
	{
		object @object = ImageResources.GetResourceManager().GetObject(StringDecryptor.DecodeString(-1095771617), ImageResources.resourceCulture);
		return (Bitmap)@object;
	}
}
