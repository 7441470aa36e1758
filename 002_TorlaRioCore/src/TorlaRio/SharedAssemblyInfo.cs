namespace TorlaRio
{
	public static class SharedAssemblyInfo
	{
		//{ major.minor.build }

		public const string Company = "TorlaRio International NV";
		public const string Copyright = "1994-2022 TorlaRio International NV";
		public const string Trademark = "";

		public const string CoreVersion = "1.0.0";
		public const string FSProVersion = "7.0.2.013";

		public static class Descriptions
		{
			public const string Core = "Core of TorlaRio";
			public const string CoreUI = "Core WPF of TorlaRio";
			public const string CoreLP = "License Protector implementation for TorlaRio";
			public const string FSPro = "Core of TorlaRio FSPro";
			public const string FSProUI = "WPF of TorlaRio FSPro";
			public const string FSProWord = "Word / VSTO of TorlaRio FSPro";
			public const string FSProApp = "Test App of TorlaRio FSPro";
			public const string FSProShell = "Shell of TorlaRio FSPro";
			public const string Update = "Update Component of TorlaRio";
			public const string UpdateUI = "Update UI of TorlaRio";
			public const string UpdateApp = "Test App of Update";
		}

		public static class Products
		{
			public const string Core = "TorlaRio Core";
			public const string CoreUI = "TorlaRio Core UI";
			public const string CoreLP = "TorlaRio License Protector";
			public const string FSPro = "TorlaRio FSPro";
			public const string FSProUI = "TorlaRio FSPro UI";
			public const string FSProWord = "TorlaRio FSPro Word";
			public const string FSProApp = "TorlaRio FSPro App";
			public const string FSProShell = "TorlaRio FSPro Shell";
			public const string Update = "TorlaRio Update";
			public const string UpdateUI = "TorlaRio Update";
			public const string UpdateApp = "TorlaRio Update App";
		}

		public static class Titles
		{
			public const string Core = "TorlaRio Core";
			public const string CoreUI = "TorlaRio Core UI";
			public const string CoreLP = "TorlaRio License Protector";
			public const string FSPro = "TorlaRio FSPro";
			public const string FSProUI = "TorlaRio FSPro UI";
			public const string FSProWord = "TorlaRio FSPro Word";
			public const string FSProApp = "TorlaRio FSPro App";
			public const string FSProShell = "TorlaRio FSPro Shell";
			public const string Update = "TorlaRio Update";
			public const string UpdateUI = "TorlaRio UpdateUI";
			public const string UpdateApp = "TorlaRio Update App";
		}
	}
}
