/*
 * Declares the layouter's reportable messages as BaseMessage subclasses. Each constructor passes a
 * severity to the base, then fixes the message's identity and attaches the caller's values as
 * parameters. Every class sets ModuleName "Visualization", main module 57 and sub-module 10, so
 * MessageCode alone tells them apart, and no two classes here share a code. A caller builds an
 * instance with the values to report and passes it on to the message handling. Every
 * Question-severity class picks a dialog format other than NoDialog; all the others use NoDialog.
 */
using torneTec.Common.MessageHandler;


namespace torneTec.Visualization.Layouter.Messages
{
	/// <summary>
	/// Error 3006. Despite the instrument in its name, its one parameter is a layout name.
	/// </summary>
	public class ErrorInstrumentCouldNotCreate : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// The base constructor runs before this body, so the severity is already set when the
		/// fields below are assigned.
		/// </summary>
		public ErrorInstrumentCouldNotCreate(string layoutname)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			// Module 57 and sub-module 10 are repeated in every class. Changing them in one class
			// only would split this set of messages across two identities.
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 3006;
			DialogFormat = DialogFormat.NoDialog;
			// The name is forwarded as given, with no null or empty check here.
			AddParameter(layoutname);
		}

		#endregion
	}

	/// <summary>
	/// Layoutexporting
	/// </summary>
	public class InfoLayoutExporting : BaseMessage
	{
		#region Constructors

		/// <param name="layout_file">
		/// Path of the layout file which will be exported
		/// </param>
		/// <param name="target_full_path">
		/// Path onto where the layout file will be exported to.
		/// </param>
		public InfoLayoutExporting(string layout_file, string target_full_path)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 4000;
			DialogFormat = DialogFormat.NoDialog;
			// The layout file is added before the target path. InfoLayoutImporting keeps the same
			// source-then-target order, so the two messages read alike.
			AddParameter(layout_file);
			AddParameter(target_full_path);
		}

		#endregion
	}

	/// <summary>
	/// Layoutimporting
	/// </summary>
	public class InfoLayoutImporting : BaseMessage
	{
		#region Constructors

		/// <param name="source_full_path">
		/// Path of the layout file which will be imported
		/// </param>
		/// <param name="target_full_path">
		/// Path onto where the layout file will be imported to.
		/// </param>
		public InfoLayoutImporting(string source_full_path, string target_full_path)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			// Code 4001 follows the exporting message's 4000. The two classes differ only in code
			// and in which side the source path comes from.
			MessageCode = 4001;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(source_full_path);
			AddParameter(target_full_path);
		}

		#endregion
	}

	/// <summary>
	/// An info message to the user that the Layout Designer Layout exists already on the disk.
	/// </summary>
	public class InfoLayoutExistsOnDisk : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Takes both the name already on disk and the generated replacement name, added in that
		/// order.
		/// </summary>
		public InfoLayoutExistsOnDisk(string existinglayoutname, string generatedlayoutname)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 4003;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(existinglayoutname);
			AddParameter(generatedlayoutname);
		}

		#endregion
	}

	/// <summary>
	/// An error on saving of a LayoutDesignerLayout
	/// </summary>
	public class ErrorLayoutSave : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 6001 reports a path, while the import and export errors further down report a
		/// layout name.
		/// </summary>
		public ErrorLayoutSave(string layoutpath)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6001;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutpath);
		}

		#endregion
	}

	/// <summary>
	/// An Loading error process of LayoutDesignerLayout
	/// </summary>
	public class ErrorLayoutLoad : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Mirrors ErrorLayoutSave with code 6002. Both take the layout path.
		/// </summary>
		public ErrorLayoutLoad(string layoutpath)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6002;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutpath);
		}

		#endregion
	}

	/// <summary>
	/// An error message to the user that Layout Designer layout couldn't be imported to the output directory.
	/// </summary>
	public class ErrorLayoutImport : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 6004 for a failed import. It takes the layout name only, not the output directory.
		/// </summary>
		public ErrorLayoutImport(string layoutname)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6004;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutname);
		}

		#endregion
	}

	/// <summary>
	/// Error 6007 names one instrument. ErrorInstrumentLoadAll (6015) takes no parameter and covers
	/// instruments failing to load as a whole.
	/// </summary>
	public class ErrorInstrumentLoad : BaseMessage
	{
		#region Constructors

		public ErrorInstrumentLoad(string instrumentname)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6007;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(instrumentname);
		}

		#endregion
	}

	/// <summary>
	/// An error message that the layout could not be exported to the target folder.
	/// </summary>
	public class ErrorLayoutExport : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 6008 for a failed export. Only the layout name goes into the message, not the
		/// target folder.
		/// </summary>
		public ErrorLayoutExport(string layoutname)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6008;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutname);
		}

		#endregion
	}

	/// <summary>
	/// An error message that instrument couldn't be saved.
	/// </summary>
	public class ErrorInstrumentSave : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// No parameter is added, so this message cannot say which instrument failed to save.
		/// </summary>
		public ErrorInstrumentSave()
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6014;
			DialogFormat = DialogFormat.NoDialog;
		}

		#endregion
	}

	/// <summary>
	/// The message that instruments couldn't be loaded from disk.
	/// </summary>
	public class ErrorInstrumentLoadAll : BaseMessage
	{
		#region Constructors

		public ErrorInstrumentLoadAll()
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6015;
			DialogFormat = DialogFormat.NoDialog;
		}

		#endregion
	}

	/// <summary>
	/// An error message to the user that a wrong file extension was chosen.
	/// </summary>
	public class ErrorLayoutWrongExtensionImport : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Takes the rejected extension itself rather than the full file path.
		/// </summary>
		public ErrorLayoutWrongExtensionImport(string wrongfileext)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 6018;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(wrongfileext);
		}

		#endregion
	}

	/// <summary>
	/// An info message to the user about the number of read connections.
	/// </summary>
	public class InfoConnectionReadCount : BaseMessage
	{
		#region Constructors

		public InfoConnectionReadCount(int nb_of_read_connections)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 7009;
			DialogFormat = DialogFormat.NoDialog;
			// The count goes in as an int and is not formatted to text here. A count of 0 is
			// passed on like any other value.
			AddParameter(nb_of_read_connections);
		}

		#endregion
	}

	/// <summary>
	/// A warning to the user that an instrument could not be found.
	/// </summary>
	public class WarningInstrumentCoudNotFind : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// The only Warning with a code below 11000.
		/// </summary>
		public WarningInstrumentCoudNotFind(string instrumentname)
			: base(Severity.Warning)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 8003;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(instrumentname);
		}

		#endregion
	}

	public class ErrorConnectionSave : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 9046 is keyed by the layout title, not its file path.
		/// </summary>
		public ErrorConnectionSave(string layouttitle)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 9046;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layouttitle);
		}

		#endregion
	}

	#region BaseMessagesConnection
	/// <summary>
	/// Error 11004 carries whatever text the caller supplies. WarningInfoText (11013) has the same
	/// shape at Warning severity.
	/// </summary>
	public class ErrorException : BaseMessage
	{
		#region Constructors

		public ErrorException(string text)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11004;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(text);
		}

		#endregion
	}

	public class InfoActionFinished : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Info 11005 has no parameter, so it cannot tell which action finished.
		/// </summary>
		public InfoActionFinished()
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11005;
			DialogFormat = DialogFormat.NoDialog;
		}

		#endregion
	}

	public class InfoFileSave : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// InfoFileSave (11006) and InfoFileLoad (11007) each take one file name and differ only in
		/// code.
		/// </summary>
		public InfoFileSave(string filename)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11006;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(filename);
		}

		#endregion
	}

	public class InfoFileLoad : BaseMessage
	{
		#region Constructors

		public InfoFileLoad(string filename)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11007;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(filename);
		}

		#endregion
	}

	public class InfoConnectionImporting : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Takes the connection file's name. InfoConnectionExporting (11010) is its counterpart for
		/// the other direction.
		/// </summary>
		public InfoConnectionImporting(string connectionFilename)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11008;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(connectionFilename);
		}

		#endregion
	}

	public class WarningConnectionLayoutNotAvailable : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Layout name comes first, then the reason text. Both are strings, so a call with the
		/// arguments swapped still compiles.
		/// </summary>
		public WarningConnectionLayoutNotAvailable(string layoutName, string reason)
			: base(Severity.Warning)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11009;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutName);
			AddParameter(reason);
		}

		#endregion
	}

	public class InfoConnectionExporting : BaseMessage
	{
		#region Constructors

		public InfoConnectionExporting(string connectionFileName)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11010;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(connectionFileName);
		}

		#endregion
	}

	public class ErrorConnectionExportLayout : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Connection export failures are split by what failed: 11011 names a layout, 11012 an
		/// instrument.
		/// </summary>
		public ErrorConnectionExportLayout(string layoutName)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11011;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutName);
		}

		#endregion
	}

	public class ErrorConnectionExportInstrument : BaseMessage
	{
		#region Constructors

		public ErrorConnectionExportInstrument(string instrumentName)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11012;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(instrumentName);
		}

		#endregion
	}

	public class WarningInfoText : BaseMessage
	{
		#region Constructors

		public WarningInfoText(string text)
			: base(Severity.Warning)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11013;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(text);
		}

		#endregion
	}

	public class ErrorLayoutTooOld : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 11014 takes the layout as a string. This class makes no age check itself; whoever
		/// raises it decides the layout is too old.
		/// </summary>
		public ErrorLayoutTooOld(string layout)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11014;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layout);
		}

		#endregion
	}

	/// <summary>
	/// Question 11016 with OptionSelectMessageBox. It and the other five conversion questions add
	/// no parameter, so the code is the only thing that varies between them.
	/// </summary>
	public class QuestionMappingConversionActiveLayout : BaseMessage
	{
		#region Constructors

		public QuestionMappingConversionActiveLayout()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11016;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	/// <summary>
	/// Info 11017 has no parameter. InfoVariableConversion (11021) is its variable-conversion twin.
	/// </summary>
	public class InfoMappingConversion : BaseMessage
	{
		#region Constructors

		public InfoMappingConversion()
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11017;
			DialogFormat = DialogFormat.NoDialog;
		}

		#endregion
	}

	public class InfoUserSelected : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Records the user's choice as a string, so callers must turn a selection into text first.
		/// </summary>
		public InfoUserSelected(string userSelection)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11018;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(userSelection);
		}

		#endregion
	}

	/// <summary>
	/// The mapping questions use 11016, 11019 and 11020 for the active layout, open layouts and
	/// experiment cases. The variable questions, 11022 to 11024, follow the same order.
	/// </summary>
	public class QuestionMappingConversionOpenLayouts : BaseMessage
	{
		#region Constructors

		public QuestionMappingConversionOpenLayouts()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11019;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	public class QuestionMappingConversionInExperiment : BaseMessage
	{
		#region Constructors

		public QuestionMappingConversionInExperiment()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11020;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	public class InfoVariableConversion : BaseMessage
	{
		#region Constructors

		public InfoVariableConversion()
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11021;
			DialogFormat = DialogFormat.NoDialog;
		}

		#endregion
	}

	public class QuestionVariableConversionActiveLayout : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Same shape as QuestionMappingConversionActiveLayout, differing only in code 11022.
		/// </summary>
		public QuestionVariableConversionActiveLayout()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11022;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	public class QuestionVariableConversionOpenLayouts : BaseMessage
	{
		#region Constructors

		public QuestionVariableConversionOpenLayouts()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11023;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	public class QuestionVariableConversionInExperiment : BaseMessage
	{
		#region Constructors

		public QuestionVariableConversionInExperiment()
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11024;
			DialogFormat = DialogFormat.OptionSelectMessageBox;
		}

		#endregion
	}

	public class OverwriteLayoutQuestion : BaseMessage
	{
		#region Constructors

		public OverwriteLayoutQuestion(string layoutName)
			: base(Severity.Question)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11025;
			// The only class here that uses DialogOnly. It is also the only Question-severity
			// message that carries a parameter.
			DialogFormat = DialogFormat.DialogOnly;
			AddParameter(layoutName);
		}

		#endregion
	}

	public class InfoLayoutImportCanceled : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Info 11026 takes the layout title. InfoImportReplaceLayout (11027) has the same shape.
		/// </summary>
		public InfoLayoutImportCanceled(string layoutTitle)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11026;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutTitle);
		}

		#endregion
	}

	public class InfoImportReplaceLayout : BaseMessage
	{
		#region Constructors

		public InfoImportReplaceLayout(string layoutTitle)
			: base(Severity.Info)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			MessageCode = 11027;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutTitle);
		}

		#endregion
	}

	public class ErrorImportPathToLong : BaseMessage
	{
		#region Constructors

		/// <summary>
		/// Error 11028 takes the full layout path. This class sets no length limit; the caller
		/// decides when a path is too long.
		/// </summary>
		public ErrorImportPathToLong(string layoutPath)
			: base(Severity.Error)
		{
			ModuleName = "Visualization";
			MainModuleNumber = 57;
			SubModuleNumber = 10;
			// 11028 is the highest code in this set. A new message copies this pattern with a code
			// no other class uses.
			MessageCode = 11028;
			DialogFormat = DialogFormat.NoDialog;
			AddParameter(layoutPath);
		}

		#endregion
	}
	#endregion
}
