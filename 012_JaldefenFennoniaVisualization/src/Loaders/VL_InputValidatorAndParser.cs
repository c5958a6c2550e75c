/*
 * Checks string-valued loading settings for a raw binary grid file and turns them into a
 * BL_DataDescription. ValidateAndParseInput resets the instance fields, then runs the file, range
 * and data-description checks, which add messages to one shared error list instead of stopping at
 * the first problem. Inside ValidateDataRanges a failed step skips the later steps, because those
 * steps index arrays the earlier step fills. The description is built, and the file length
 * compared with the size it implies, only when no error has been recorded. All collected messages
 * end up in one FennoniaException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
	/// <summary>
	/// Validates user loading settings for a raw binary grid file and builds a BL_DataDescription;
	/// all detected problems are collected and reported together in one FennoniaException.
	/// </summary>
	public class VL_InputValidatorAndParser
	{
		/// <summary>
		/// Every check appends its messages here; the list is reused between calls and emptied by
		/// ClearVariables.
		/// </summary>
		List<string> errors;
		/// <summary>
		/// Length of the data file in bytes, or -1 when it could not be read.
		/// </summary>
		long fileSize;

		BL_DataDescription dataDescription;
		BL_ModuleSettings settings;

		string[] attributeNames;
		string[] attributeDataTypeNames;
		int[] attributesDimension;

		System.Globalization.NumberFormatInfo numberFormat;

		/// <summary>
		/// Parsed from semicolon-separated settings; after CheckDataDimension passes, each has
		/// exactly one entry per grid axis.
		/// </summary>
		int[] sizes;
		/// <summary>
		/// Null when no data subset is requested, otherwise one inclusive index per axis.
		/// </summary>
		int[] minIndeces, maxIndeces;
		double[] mins, maxs;
		string dataDesc;
		int dataDimension;


		/// <summary>
		/// One flag per attribute, taken from an optional "inv" suffix unless settings.InvertEndian
		/// replaces the whole array.
		/// </summary>
		bool[] invertEndian;



		// This method checks the input parameters:

		public BL_DataDescription ValidateAndParseInput(BL_ModuleSettings settings)
		{
			// Numbers are parsed with the current thread culture, so whether "1.5" or "1,5" is
			// accepted depends on that culture.
			this.numberFormat = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;
			this.settings = settings;
			// Fields keep values from the previous call, so they are reset before any check writes
			// to them.
			ClearVariables();

			ValideteFileReadability();
			ValidateDataRanges();
			ValidateAndParseDataDesc();

			// Runs after ValidateAndParseDataDesc so that a user-supplied array overrides the
			// per-attribute "inv" flags.
			SetEndian();

			if (errors.Count == 0) { // if some errors were detected parsing should not be continue (runtime exceptions)
				dataDescription = new BL_DataDescription(settings.DataFilePath, dataDimension, settings.HeaderSize, sizes, mins, maxs, minIndeces, maxIndeces, attributeNames, attributeDataTypeNames, attributesDimension, invertEndian, settings.PointOrCells);
				// Needs dataDescription.SampleSizeInBytes, so it can only run after the
				// description is constructed.
				ValidateFileSize();
			}


			if (errors.Count != 0) {
				// For errors "A." and "B." the message becomes "A. B. ", with a trailing space.
				string allErrors = "";
				for (int i = 0; i < errors.Count; i++) {
					allErrors += errors[i];
					allErrors += " ";
				}
				throw new FennoniaException(this, allErrors);
			}

			return dataDescription;
		}




		void ClearVariables() {
			dataDescription = null;
			mins = null; maxs = null; sizes = null; minIndeces = null; maxIndeces = null;
			fileSize = -1;
			dataDimension = -1;

			attributeNames = null;
			attributesDimension = null;
			attributeDataTypeNames = null;

			if (errors == null)
				errors = new List<string>();
			else
				errors.Clear();
		}

		/// <summary>
		/// Each early return stops later checks that would fail on the same path. Only IOException
		/// and UnauthorizedAccessException become messages; any other exception propagates.
		/// </summary>
		void ValideteFileReadability() {
			if (settings.DataFilePath == null) {
				errors.Add("No file path sppecified.");
				return; //Could not read the specified file further
			}
			if (!File.Exists(settings.DataFilePath)) {
				errors.Add("Specified file does not exist.");
				return; //Could not read the specified file further
			}

			//A simple way to check if the file can be opened for reading.
			try {
				fileSize = -1;
				FileStream file = new FileStream(settings.DataFilePath, FileMode.Open, FileAccess.Read);
				fileSize = file.Length;
				if (!file.CanRead)
					errors.Add("Unable to read the specified file.");
				if (!file.CanSeek)
					errors.Add("Unable to seek in the specified file.");
				file.Close();
			}
			catch (IOException) {
				errors.Add("Unable to open specified file.");
			}
			catch (UnauthorizedAccessException) {
				errors.Add("You do not have access to the file.");
			}
		}




		/// <summary>
		/// A chain of steps that each return false on failure; every step relies on arrays or
		/// counts set by the steps before it.
		/// </summary>
		void ValidateDataRanges() {
			//CHECK THAT THE MINS, MAXES, DIMENSION ARE NOT NULL
			if (!CheckMinsMaxesSizesNotEmpty()) {
				return; //stop check because minimums will cause troubles
			}

			//TURN STRING MINS MAXSES DIMENSIONS INTO ARRAYS
			if (!ParseMinsMaxsSizes()) {
				return; //stop check becuause we parsed minums and maxes wrongly
			}

			//CHECK THAT THE GRID DIMENSION IS TWO, THREE OR FOUR
			if (!CheckDataDimension()) {
				return; //mins,maxs, dimensions of data are incorrect 
			}

			//CHECK THAT THE MINS ARE LOWER THAN MAXMS AND THAT THE SIZES ARE ABOVE ZERO
			if (!CheckMinsLoverMaxsAndSizesGraterZero()) {
				return; //we could not check if we are loading data subset
			}


			//HERE LETS CHECK IF THE USER INTEND TO LOAD JUST A PART OF THE DATA
			if (CheckDataSubsetFilled() && ParseDataSubset() && CheckDataSubsetDimension()) {
				CheckDataSubsetRange(); //read data subset
			}
		}

		/// <summary>
		/// Attributes are separated by ';', and each one is "name,type[dimension]" with an optional
		/// ",inv". For example, "p,type[3],inv" gives the name p, dimension 3 and an inverted flag,
		/// provided the type is listed in dataTypeNames.
		/// </summary>
		void ValidateAndParseDataDesc() {
			//CHECK IF THE DATA DESCRIPTION IS NOT NULL
			if (settings.DataDesc == null || settings.DataDesc.CompareTo("") == 0) {
				errors.Add("No data description.");
				return;
			}
			dataDesc = settings.DataDesc;

			//FIRST SEPARATE DATA DESC INTO GROUPS OF ATTRIBUTE -- NAME, ATTRIBUTE TYPE
			string[] attributeParse1, attributeParse2;
			bool checkType;
			int i, j;

			// A trailing ';' yields an empty last entry, which splits into one field and is
			// reported as an invalid attribute setting.
			attributeParse1 = settings.DataDesc.Trim().Split(';');
			attributeNames = new string[attributeParse1.Length];
			attributesDimension = new int[attributeParse1.Length];
			attributeDataTypeNames = new string[attributeParse1.Length];
			// A local array is always created; when settings.InvertEndian is set, SetEndian
			// replaces it afterwards.
			invertEndian = new bool[attributeParse1.Length];

			for (i = 0; i < attributeParse1.Length; i++) {
				attributeParse2 = attributeParse1[i].Split(',');
				if (attributeParse2.Length != 2 && attributeParse2.Length != 3) {
					errors.Add(attributeParse1[i] + " is not a valid attribute setting.");
					// Skipping leaves this index's name, type and dimension at null or 0.
					continue;
				}
				attributeNames[i] = attributeParse2[0];
				
				// check the inv setting parameter:
				if (attributeParse2.Length == 3) {
					// The third field must equal "inv" exactly; any other text is reported.
					if (attributeParse2[2].CompareTo("inv") == 0)
						invertEndian[i] = true;
					else
						errors.Add(attributeParse2[0] + "'s invert setting is not valid");
				}
				else if (invertEndian != null)
					invertEndian[i] = false;

				//THEN SEPARATE TYPE AND DIMENSION
				if (BinaryLoaderGlobalConstants.dataAttributeRegex.IsMatch(attributeParse2[1])) {
					string[] attributeParse3;
					attributeParse3 = attributeParse2[1].Split('[');
					checkType = false;

					//CHECK THAT THE TYPE IS KNOWN
					for (j = 0; j < BinaryLoaderGlobalConstants.dataTypeNames.Length; j++) {
						if (attributeParse3[0].CompareTo(BinaryLoaderGlobalConstants.dataTypeNames[j]) == 0) {
							attributeDataTypeNames[i] = attributeParse3[0];
							checkType = true;
							break;
						}
					}
					if (!checkType) {
						errors.Add("Unknown data type: " + attributeParse3[0]);
					}
					//CHECK THAT THE REST OF THE STRING IS AN INTEGER
					attributeParse3 = attributeParse3[1].Split(']');
					// A non-positive dimension is reported and leaves 0 in attributesDimension.
					if (int.Parse(attributeParse3[0]) <= 0) {
						errors.Add("Attribute dimension can not be <= 0: " + attributeParse1[i]);
					}
					else {
						attributesDimension[i] = int.Parse(attributeParse3[0]);
					}
				}
				else {
					errors.Add("Improper data type syntax: " + attributeParse2[1]);
				}
			}
		}

		/// <summary>
		/// The expected size is SampleSizeInBytes times the product of the sizes, plus HeaderSize.
		/// With 12-byte samples, sizes 10;20;5 and a 16-byte header, that is 12*1000+16 = 12016. An
		/// IOException here is thrown at once, not added to the list.
		/// </summary>
		void ValidateFileSize() {
			try {
				FileStream stream = new FileStream(settings.DataFilePath, FileMode.Open, FileAccess.Read);
				long in_size = stream.Length;
				stream.Close();

				long out_size = dataDescription.SampleSizeInBytes;
				// DataDim equals sizes.Length here, because CheckDataDimension has already passed.
				for (int i = 0; i < settings.DataDim; i++) {
					out_size *= sizes[i];
				}
				out_size += settings.HeaderSize;

				if (out_size != in_size)
					errors.Add("Non-equal data and file dataSizes. file: " + in_size + "b data: " + out_size);
			}
			catch (IOException ex) {
				throw new FennoniaException(this, "An error occured opening the specified file.", ex);
			}
		}

		void SetEndian() {
			// Replaces the whole array rather than merging flags per attribute.
			if (settings.InvertEndian != null)
				invertEndian = settings.InvertEndian;
		}


		
		// CHECK METHODS:

		bool CheckMinsMaxesSizesNotEmpty() {
			bool returnState;
			returnState = true;
			// All four fields are checked before returning, so every missing one is reported
			// together; a DataDim of 0 counts as not filled in.
			if (settings.DataDim == 0) {
				errors.Add("Grid dimension is not filled in.");
				returnState = false;
			}
			if (settings.Mins == null || settings.Mins.CompareTo("") == 0) {
				errors.Add("Minimal values are not filled in.");
				returnState = false;
			}
			if (settings.Maxs == null || settings.Maxs.CompareTo("") == 0) {
				errors.Add("Maximal values are not filled in.");
				returnState = false;
			}
			if (settings.Sizes == null || settings.Sizes.CompareTo("") == 0) {
				errors.Add("NumberOfSamples, minsS or maxsS not filled in.");
				returnState = false;
			}
			return returnState;
		}

		bool ParseMinsMaxsSizes() {
			string[] minsS, maxsS, sizesS;
			// The three lists are split independently; their lengths are compared with DataDim
			// only later, in CheckDataDimension.
			minsS = settings.Mins.Split(';');
			mins = new double[minsS.Length];
			maxsS = settings.Maxs.Split(';');
			maxs = new double[maxsS.Length];
			sizesS = settings.Sizes.Split(';');
			sizes = new int[sizesS.Length];
			bool returnState;
			returnState = true;
			int i;

			for (i = 0; i < minsS.Length; i++) {
				try {
					mins[i] = double.Parse(minsS[i], numberFormat);
				}
				catch (FormatException) {
					errors.Add(minsS[i] + " is not a double value");
					returnState = false;
				}
			}

			for (i = 0; i < maxsS.Length; i++) {
				try {
					maxs[i] = double.Parse(maxsS[i], numberFormat);
				}
				catch (FormatException) {
					errors.Add(maxsS[i] + " is not a double value");
					returnState = false;
				}
			}

			for (i = 0; i < sizesS.Length; i++) {
				try {
					sizes[i] = int.Parse(sizesS[i], numberFormat);
				}
				catch (FormatException) {
					errors.Add(sizesS[i] + " is not an integer value");
					returnState = false;
				}
			}
			return returnState;
		}

		bool CheckDataDimension() {
			bool returnState = false;
			// dataDimension is set even when it turns out invalid, and is then used by the later
			// subset checks.
			dataDimension = settings.DataDim;

			for (int i = 0; i < BinaryLoaderGlobalConstants.allowedDimension.Length; i++) {
				if (dataDimension == BinaryLoaderGlobalConstants.allowedDimension[i]) {
					returnState = true;
					break;
				}
			}


			if (returnState) {
				// Counts are compared only when the dimension itself is allowed; otherwise the
				// single dimension message is added.
				if (mins.Length != dataDimension) {
					errors.Add("MinimalValues dimension is not same as data dimension.");
					returnState = false;
				}
				if (maxs.Length != dataDimension) {
					errors.Add("MaximalValues dimension is not same as data dimension.");
					returnState = false;
				}
				if (sizes.Length != dataDimension) {
					errors.Add("NumberOfSamples dimension is not same as data dimension.");
					returnState = false;
				}
			}
			else
				errors.Add(dataDimension + " is not an allowed data dimension (allowed values are 2,3,4)");

			return returnState;
		}

		bool CheckMinsLoverMaxsAndSizesGraterZero() {
			bool returnState;
			returnState = true;
			// Relies on mins, maxs and sizes having the same length, which CheckDataDimension
			// ensured. For example, mins 0;0 with maxs 1;0 reports "mins[1] >= maxs[1]".
			for (int i = 0; i < mins.Length; i++) {
				if (mins[i] >= maxs[i]) {
					errors.Add("mins[" + i + "] >= maxs[" + i + "]");
					returnState = false;
				}
				if (sizes[i] <= 0) {
					errors.Add("dataSizes[" + i + "] <= 0");
					returnState = false;
				}
			}
			return returnState;
		}

		bool CheckDataSubsetFilled() {
			bool returnState;
			// There are three cases: both empty means no subset and null index arrays, both filled
			// returns true, and exactly one filled is reported as an error.
			if ((settings.MinIndeces == null || settings.MinIndeces.CompareTo("") == 0)
				 && (settings.MaxIndeces == null || settings.MaxIndeces.CompareTo("") == 0)) {
				minIndeces = null;
				maxIndeces = null;
				returnState = false;
			}
			else if (settings.MinIndeces != null && settings.MinIndeces.CompareTo("") != 0
						&& settings.MaxIndeces != null && settings.MaxIndeces.CompareTo("") != 0) {
				returnState = true;
			}
			else {
				errors.Add("Fill in all data subset settings or none.");
				returnState = false;
			}
			return returnState;
		}

		bool ParseDataSubset() {
			// Both strings are non-null here, because this only runs after CheckDataSubsetFilled
			// returns true.
			string[] minIndecesS = settings.MinIndeces.Split(';');
			minIndeces = new int[minIndecesS.Length];
			string[] maxIndecesS = settings.MaxIndeces.Split(';');
			maxIndeces = new int[maxIndecesS.Length];

			bool returnState;
			returnState = true;
			int i;

			for (i = 0; i < minIndeces.Length; i++) {
				try {
					minIndeces[i] = int.Parse(minIndecesS[i], numberFormat);
				}
				catch (FormatException) {
					errors.Add(minIndecesS[i] + " is not a valid integer value.");
					returnState = false;
				}
			}

			for (i = 0; i < maxIndeces.Length; i++) {
				try {
					maxIndeces[i] = int.Parse(maxIndecesS[i], numberFormat);
				}
				catch (FormatException) {
					errors.Add(maxIndecesS[i] + " is not a valid integer value.");
					returnState = false;
				}
			}
			return returnState;
		}

		bool CheckDataSubsetDimension() {
			bool returnState;
			returnState = true;
			// Matching dataDimension lets CheckDataSubsetRange index sizes with the same axis
			// index.
			if (minIndeces.Length != dataDimension) {
				errors.Add("MinIndeces are of wrong dimension.");
				returnState = false;
			}
			if (maxIndeces.Length != dataDimension) {
				errors.Add("MaxIndeces are of wrong dimension.");
				returnState = false;
			}
			return returnState;
		}

		bool CheckDataSubsetRange() {
			bool returnState;
			returnState = true;
			// Each axis must satisfy 0 <= min <= max < sizes[i]. With size 10, min 2 and max 9
			// pass, while max 10 fails.
			for (int i = 0; i < minIndeces.Length; i++) {
				if (minIndeces[i] < 0) {
					errors.Add("Minimal index " + minIndeces[i] + " is <= 0.");
					returnState = false;
				}
				if (minIndeces[i] >= sizes[i]) {
					errors.Add("Minimal index " + minIndeces[i] + "is >= maximal allowed index.");
					returnState = false;
				}
				if (minIndeces[i] > maxIndeces[i]) {
					errors.Add("Minimal index " + minIndeces[i] + " is > than maximal index.");
					returnState = false;
				}
			}
			for (int i = 0; i < maxIndeces.Length; i++) {
				if (maxIndeces[i] < 0) {
					errors.Add("Maximal index " + maxIndeces[i] + " is < 0");
					returnState = false;
				}
				if (maxIndeces[i] >= sizes[i]) {
					errors.Add("Maximal index " + maxIndeces[i] + " is >= maximal allowe index.");
					returnState = false;
				}
			}
			return returnState;
		}
	}
}
