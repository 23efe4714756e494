namespace SyleRia.Text {

	/// <summary>
	/// Supports tokenising a string.  A  <tt>string</tt>.<tt>Split()</tt> operation raises questions over 
	/// string termination handling, whereas <tt>tokenise()</tt> cleanly terminates 
	/// and returns an empty string instead.
	/// </summary>
	/// <seealso cref="string.Split(char[])"/>
	public sealed class Tokeniser {

		/// <summary>
		/// Only static members are offered, so instances are never needed.
		/// </summary>
		private Tokeniser() {
		}


		/// <summary>
		/// Tokenises <i>s</i> about the delim string. Returns an array of size one
		/// if delim is not in <i>s</i>. Returns an empty array i <i>s</i> is null.
		/// </summary>
		public static string[] Tokenise(string s, string delim) {
			if (s == null) {
				return new string[0];
			}
			// An empty input yields one empty token rather than none, matching the character
			// overload, where Split on "" returns a single "".
			if (s.Length == 0) {
				string[] ss = new string[1];
				ss[0] = "";
				return ss;
			}
			int in_p = 0;
			int iCount = 1;
			// The first pass only counts delimiters to size the array. Stepping past the whole
			// delimiter means overlapping matches are not counted, so "aaa" split on "aa" gives
			// two tokens, "" and "a".
			while ((in_p = s.IndexOf(delim, in_p)) >= 0) {
				in_p += delim.Length;
				iCount++;
			}
			string[] tokens = new string[iCount];
			if (iCount == 1) {
				tokens[0] = s;				// just the single string
			} else {
				in_p = 0;
				int w = 0;
				int i = 0;
				// This pass must step exactly as the counting pass did, so that i never goes past
				// iCount - 1 and every slot is filled.
				while ((in_p = s.IndexOf(delim, in_p)) >= 0) {
					tokens[i] = s.Substring(w, in_p - w);
					in_p += delim.Length;
					w = in_p;
					i++;
				}
				// A trailing delimiter leaves w equal to s.Length. For example, "a~b~" split on
				// "~" gives "a", "b" and a final "".
				if (w < s.Length) {
					tokens[i] = s.Substring(w);
				} else if (w == s.Length) {
					tokens[i] = ""; // last character is a delim
				}
			}
			return tokens;
		} // Tokenise


		/// <summary>
		/// Tokenises <i>s</i> about the delim string. Returns an array of size one
		/// if delim is not in <i>s</i>. Returns an empty array is <i>s</i> is null.
		/// If <i>bElideBlanks</i> is <i>true</i> then empty tokens are not added to the
		/// token list and are ignored. This means <tt>a~~b</tt>returns only two tokens rather 
		/// than three when split by the <tt>~</tt> character.
		/// </summary>
		public static string[] Tokenise(string s, string delim, bool bElideBlanks) {
			string[] tokens = Tokenise(s, delim);
			if (bElideBlanks == true && tokens != null) {
				int i, iSize = tokens.Length;
				int iNullElisions = 0;
				for (i = 0; i < iSize; i++) {
					if (tokens[i] == null || tokens[i] == "") {
						iNullElisions++;
					}
				}
				// A new array is built only when something is removed. An all-blank result becomes
				// an empty array, the same shape as a null input.
				if (iNullElisions > 0) {
					if (iNullElisions == iSize) {
						tokens = new string[0];
					} else {
						// The size is exact, so j ends at temp.Length once every non-blank token
						// is copied in order.
						string[] temp = new string[iSize - iNullElisions];
						i = 0;
						int j = 0;
						for (; i < iSize; i++) {
							if (tokens[i] != null && tokens[i] != "") {
								temp[j++] = tokens[i];
							}
						}
						tokens = temp;
					}
				}
			}
			return tokens;
		} // Tokenise


		/// <summary>
		/// Tokenises <i>s</i> about the <i>delim</i> character.
		/// Returns an empty array if <i>s</i> is null. If <i>s</i> is "" then
		/// an array with one empty element is returned. If no <i>delim</i>
		/// is found, the returned array contains one element of <i>s</i>.
		/// </summary>
		public static string[] Tokenise(string s, char delim) {
			if (s == null) {
				return new string[0];
			}
			// Split keeps empty pieces, so "a~~b" gives three tokens here.
			return s.Split(delim);
		}

		/// <summary>
		/// Tokenises <i>s</i> about the <i>delim</i> character.
		/// Returns an empty array if <i>s</i> is null. If <i>s</i> is "" then
		/// an array with one empty element is returned. If no <i>delim</i>
		/// is found, the returned array contains one element of <i>s</i>.
		/// If <i>bElideBlanks</i> is <i>true</i> then empty tokens are not added to the
		/// token list and are ignored. This means <tt>a~~b</tt>returns only two tokens rather 
		/// than three when split by the <tt>~</tt> character.
		/// </summary>		
		public static string[] Tokenise(string s, char delim, bool bElideBlanks) {
			string[] tokens = Tokenise(s, delim);
			if (bElideBlanks == true && tokens != null) {
				int i, iSize = tokens.Length;
				int iNullElisions = 0;
				for (i = 0; i < iSize; i++) {
					if (tokens[i] == null || tokens[i] == "") {
						iNullElisions++;
					}
				}
				if (iNullElisions > 0) {
					if (iNullElisions == iSize) {
						tokens = new string[0];
					} else {
						string[] temp = new string[iSize - iNullElisions];
						i = 0;
						int j = 0;
						for (; i < iSize; i++) {
							if (tokens[i] != null && tokens[i] != "") {
								temp[j++] = tokens[i];
							}
						}
						tokens = temp;
					}
				}
			}
			return tokens;
		} // Tokenise

	} // class Tokeniser 
} // namespace SyleRia.Text
