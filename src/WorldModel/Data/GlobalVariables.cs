/*
 * Writable static names shared across the program; DataLoader joins the manufacturer, product and
 * folder names into its data and resource paths.
 */
namespace WorldModel.Data
{
	public static class GlobalVariables
    {
        public static string ManufacturerName = "Zenraren";
        public static string ProductName = "Contoso World Model";
		public static string DataFolderName = "Data";
		public static string SupportingDocsFolderName = "Supporting Docs";
        public static string ZippedMapFileName = "MapData.zip";

        public static string ZenrarenInfotechEmailAddress = "info@contoso.example";
    }
}
