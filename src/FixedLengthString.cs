/*
 * Models a mutable text value whose length is fixed when it is created, held in a char buffer
 * padded with spaces. Positions in SetRange, SetFrom, ClearRange and Substring are 1-based and
 * inclusive. Writes copy at most as many chars as fit, so an instance never changes length;
 * concatenation and Substring build new instances instead. Comparisons, Equals and GetHashCode pad
 * the shorter operand with spaces, so values that differ only in trailing spaces are equal. String
 * operands become char arrays, and an implicit conversion lets a plain string stand in for an
 * instance.
 */
using System;

internal sealed class FixedLengthString
{
	/// <summary>
	/// Starts as an empty array, so a null array passed to the char[] constructor leaves a
	/// zero-length value.
	/// </summary>
	private char[] buffer = new char[0];

	public FixedLengthString(int length)
	{
		// A negative length is treated as zero rather than failing.
		if (length < 0)
		{
			length = 0;
		}
		buffer = new char[length];
		// Fills with spaces, the char every trim, compare and clear method treats as blank.
		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = ' ';
		}
	}

	public FixedLengthString(char[] chars, bool copy)
	{
		if (chars != null)
		{
			// With copy false the instance shares the caller's array, so edits through either side
			// are seen by both; the string constructor gets its own array from ToCharArray.
			if (copy)
			{
				buffer = new char[chars.Length];
				Array.Copy(chars, buffer, buffer.Length);
			}
			else
			{
				buffer = chars;
			}
		}
	}

	public FixedLengthString(string text)
		: this(text.ToCharArray(), copy: false)
	{
	}

	/// <summary>
	/// Starts as length spaces, then Assign copies text from position 1, so longer text is cut at
	/// length and shorter text leaves trailing spaces: ("ab", 4) gives "ab  ".
	/// </summary>
	public FixedLengthString(string text, int length)
		: this(length)
	{
		this.Assign(text);
	}

	/// <summary>
	/// Returns the live buffer, not a copy; Substring and Add fill a new instance by writing
	/// through it.
	/// </summary>
	public char[] GetChars()
	{
		return buffer;
	}

	public int GetLength()
	{
		return buffer.Length;
	}

	/// <summary>
	/// Copies into positions start..end with end clamped to the length and the count limited to
	/// chars.Length; positions past the copied chars keep their old content. Example: on "hello",
	/// SetRange(2, 4, "xy") copies min(3, 2) = 2 chars and yields "hxylo".
	/// </summary>
	public void SetRange(int start, int end, char[] chars)
	{
		if (end > GetLength())
		{
			end = GetLength();
		}
		int num = end - start + 1;
		num = Math.Min(num, chars.Length);
		// Converts the 1-based start to an array index.
		start--;
		Array.Copy(chars, 0, buffer, start, num);
	}

	public void SetFrom(int start, char[] chars)
	{
		this.SetRange(start, GetLength(), chars);
	}

	/// <summary>
	/// Overwrites from position 1 without clearing, so "hello" assigned "hi" becomes "hillo".
	/// </summary>
	public void Assign(char[] chars)
	{
		this.SetFrom(1, chars);
	}

	public void SetRange(int start, int end, string text)
	{
		this.SetRange(start, end, text.ToCharArray());
	}

	public void SetFrom(int start, string text)
	{
		this.SetFrom(start, text.ToCharArray());
	}

	public void Assign(string text)
	{
		this.Assign(text.ToCharArray());
	}

	/// <summary>
	/// Clearing first blanks any tail beyond chars: "hello" replaced with "hi" becomes "hi"
	/// followed by three spaces.
	/// </summary>
	public void Replace(char[] chars)
	{
		this.Clear();
		this.Assign(chars);
	}

	/// <summary>
	/// Goes through Replace, so after a shorter other's text come spaces, not this value's old
	/// chars.
	/// </summary>
	public void Assign(FixedLengthString other)
	{
		this.Replace(other.GetChars());
	}

	public void Replace(string text)
	{
		this.Replace(text.ToCharArray());
	}

	/// <summary>
	/// Returns a new instance of length end-start+1 from 1-based inclusive positions; end is not
	/// clamped, so it must not exceed GetLength(). Example: "hello".Substring(2, 4) is "ell".
	/// </summary>
	public FixedLengthString Substring(int start, int end)
	{
		int num = end - start + 1;
		FixedLengthString result = new FixedLengthString(num);
		start--;
		Array.Copy(buffer, start, result.GetChars(), 0, num);
		return result;
	}

	public FixedLengthString Substring(int start)
	{
		return this.Substring(start, GetLength());
	}

	public void ToUpperCase()
	{
		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = char.ToUpper(buffer[i]);
		}
	}

	public void ToLowerCase()
	{
		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = char.ToLower(buffer[i]);
		}
	}

	public void Clear()
	{
		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = ' ';
		}
	}

	/// <summary>
	/// Blanks positions start..end inclusive with end clamped, so ClearRange(3, 99) on a 5-char
	/// value clears positions 3 to 5.
	/// </summary>
	public void ClearRange(int start, int end)
	{
		start--;
		for (int num = Math.Min(end, buffer.Length); start < num; start++)
		{
			buffer[start] = ' ';
		}
	}

	public void ClearTo(int end)
	{
		this.ClearRange(1, end);
	}

	/// <summary>
	/// An empty or all-space value yields 0; otherwise the whole buffer goes to Convert.ToInt32,
	/// which throws FormatException on non-numeric text.
	/// </summary>
	public int ToInt32()
	{
		if (this.TrimmedLength() == 0)
		{
			return 0;
		}
		return Convert.ToInt32(new string(buffer));
	}

	/// <summary>
	/// Strips only trailing spaces; leading spaces and other whitespace stay.
	/// </summary>
	public string ToTrimmedString()
	{
		string value = new string(buffer);
		return value.TrimEnd(' ');
	}

	/// <summary>
	/// Shifts content left past leading spaces and refills the freed tail with spaces, keeping the
	/// length: "  ab" becomes "ab  ".
	/// </summary>
	public void TrimLeft()
	{
		int num = 0;
		for (int i = 0; i < buffer.Length && buffer[i] == ' '; i++)
		{
			num++;
		}
		if (num == 0)
		{
			return;
		}
		int num2 = buffer.Length - num;
		for (int j = 0; j < buffer.Length; j++)
		{
			if (j < num2)
			{
				buffer[j] = buffer[num + j];
			}
			else
			{
				buffer[j] = ' ';
			}
		}
	}

	/// <summary>
	/// Reversing, trimming left and reversing back moves trailing spaces to the front,
	/// right-aligning the text: "ab  " becomes "  ab".
	/// </summary>
	public void TrimRight()
	{
		Array.Reverse(buffer);
		this.TrimLeft();
		Array.Reverse(buffer);
	}

	/// <summary>
	/// Counts back from the end over spaces: "ab  " gives 2 and an all-space value gives 0.
	/// </summary>
	public int TrimmedLength()
	{
		int num = buffer.Length;
		char c = ' ';
		for (int num2 = buffer.Length - 1; num2 > -1; num2--)
		{
			if (buffer[num2] != c)
			{
				break;
			}
			num--;
		}
		return num;
	}

	public static FixedLengthString operator +(FixedLengthString a, FixedLengthString i)
	{
		return FixedLengthString.Add(a.GetChars(), i.GetChars());
	}

	/// <summary>
	/// A string on either side is turned into a char array first, so mixed operands behave like two
	/// instances.
	/// </summary>
	public static FixedLengthString operator +(string a, FixedLengthString i)
	{
		return FixedLengthString.Add(a.ToCharArray(), i.GetChars());
	}

	public static FixedLengthString operator +(FixedLengthString a, string i)
	{
		return FixedLengthString.Add(a.GetChars(), i.ToCharArray());
	}

	/// <summary>
	/// The result's length is the sum of both lengths and keeps a's trailing spaces, so "ab " + "c"
	/// has length 4.
	/// </summary>
	public static FixedLengthString Add(char[] a, char[] i)
	{
		FixedLengthString result = new FixedLengthString(a.Length + i.Length);
		Array.Copy(a, result.GetChars(), a.Length);
		Array.Copy(i, 0, result.GetChars(), a.Length, i.Length);
		return result;
	}

	public static bool operator ==(FixedLengthString a, FixedLengthString i)
	{
		return FixedLengthString.EqualChars(a.GetChars(), i.GetChars());
	}

	public static bool operator ==(string a, FixedLengthString i)
	{
		return FixedLengthString.EqualChars(a.ToCharArray(), i.GetChars());
	}

	public static bool operator ==(FixedLengthString a, string i)
	{
		return FixedLengthString.EqualChars(a.GetChars(), i.ToCharArray());
	}

	public static bool operator !=(FixedLengthString a, FixedLengthString i)
	{
		return !FixedLengthString.EqualChars(a.GetChars(), i.GetChars());
	}

	public static bool operator !=(string a, FixedLengthString i)
	{
		return !FixedLengthString.EqualChars(a.ToCharArray(), i.GetChars());
	}

	public static bool operator !=(FixedLengthString a, string i)
	{
		return !FixedLengthString.EqualChars(a.GetChars(), i.ToCharArray());
	}

	/// <summary>
	/// Pads both arrays with spaces to the longer length, then compares char by char, ordinal and
	/// case-sensitive, so "ab" equals "ab  ".
	/// </summary>
	public static bool EqualChars(char[] a, char[] i)
	{
		int num = Math.Max(a.Length, i.Length);
		char[] array = FixedLengthString.PadTo(a, num);
		char[] array2 = FixedLengthString.PadTo(i, num);
		if (array.Length != array2.Length)
		{
			return false;
		}
		bool result = true;
		int num2 = 0;
		while (true)
		{
			if (num2 < array.Length)
			{
				if (array[num2] != array2[num2])
				{
					result = false;
					break;
				}
				num2++;
				continue;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Casting to object before the null test avoids the overloaded ==, which would call GetChars
	/// on null and throw.
	/// </summary>
	public override bool Equals(object a)
	{
		if (a == null)
		{
			return false;
		}
		FixedLengthString other = a as FixedLengthString;
		if ((object)other == null)
		{
			return false;
		}
		return FixedLengthString.EqualChars(other.GetChars(), this.GetChars());
	}

	/// <summary>
	/// Hashes the trailing-trimmed text so values equal under space padding, like "ab" and "ab  ",
	/// hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return this.ToTrimmedString().GetHashCode();
	}

	public static bool operator >(FixedLengthString a, FixedLengthString i)
	{
		return FixedLengthString.GreaterChars(a.GetChars(), i.GetChars());
	}

	public static bool operator >(string a, FixedLengthString i)
	{
		return FixedLengthString.GreaterChars(a.ToCharArray(), i.GetChars());
	}

	public static bool operator >(FixedLengthString a, string i)
	{
		return FixedLengthString.GreaterChars(a.GetChars(), i.ToCharArray());
	}

	/// <summary>
	/// The EqualChars test is needed because GreaterChars returns false for equal values.
	/// </summary>
	public static bool operator >=(FixedLengthString a, FixedLengthString i)
	{
		if (!FixedLengthString.EqualChars(a.GetChars(), i.GetChars()))
		{
			return FixedLengthString.GreaterChars(a.GetChars(), i.GetChars());
		}
		return true;
	}

	public static bool operator >=(string a, FixedLengthString i)
	{
		if (!FixedLengthString.EqualChars(a.ToCharArray(), i.GetChars()))
		{
			return FixedLengthString.GreaterChars(a.ToCharArray(), i.GetChars());
		}
		return true;
	}

	public static bool operator >=(FixedLengthString a, string i)
	{
		if (!FixedLengthString.EqualChars(a.GetChars(), i.ToCharArray()))
		{
			return FixedLengthString.GreaterChars(a.GetChars(), i.ToCharArray());
		}
		return true;
	}

	/// <summary>
	/// After padding, the first differing position decides by UTF-16 code, and equal arrays give
	/// false. Padding matters: "a" against "a!" compares ' ' (32) with '!' (33), so "a" is not
	/// greater.
	/// </summary>
	public static bool GreaterChars(char[] a, char[] i)
	{
		int num = Math.Max(a.Length, i.Length);
		char[] array = FixedLengthString.PadTo(a, num);
		char[] array2 = FixedLengthString.PadTo(i, num);
		bool result = false;
		for (int j = 0; j < array.Length; j++)
		{
			if (array[j] != array2[j])
			{
				if (array[j] > array2[j])
				{
					result = true;
					break;
				}
				if (array[j] < array2[j])
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	public static bool operator <(FixedLengthString a, FixedLengthString i)
	{
		return FixedLengthString.LessChars(a.GetChars(), i.GetChars());
	}

	public static bool operator <(string a, FixedLengthString i)
	{
		return FixedLengthString.LessChars(a.ToCharArray(), i.GetChars());
	}

	public static bool operator <(FixedLengthString a, string i)
	{
		return FixedLengthString.LessChars(a.GetChars(), i.ToCharArray());
	}

	public static bool operator <=(FixedLengthString a, FixedLengthString i)
	{
		if (!FixedLengthString.EqualChars(a.GetChars(), i.GetChars()))
		{
			return FixedLengthString.LessChars(a.GetChars(), i.GetChars());
		}
		return true;
	}

	public static bool operator <=(string a, FixedLengthString i)
	{
		if (!FixedLengthString.EqualChars(a.ToCharArray(), i.GetChars()))
		{
			return FixedLengthString.LessChars(a.ToCharArray(), i.GetChars());
		}
		return true;
	}

	public static bool operator <=(FixedLengthString a, string i)
	{
		if (!FixedLengthString.EqualChars(a.GetChars(), i.ToCharArray()))
		{
			return FixedLengthString.LessChars(a.GetChars(), i.ToCharArray());
		}
		return true;
	}

	/// <summary>
	/// Mirror of GreaterChars: true only if the first differing padded char is smaller, so &lt;=
	/// adds the EqualChars test.
	/// </summary>
	public static bool LessChars(char[] a, char[] i)
	{
		int num = Math.Max(a.Length, i.Length);
		char[] array = FixedLengthString.PadTo(a, num);
		char[] array2 = FixedLengthString.PadTo(i, num);
		bool result = false;
		for (int j = 0; j < array.Length; j++)
		{
			if (array[j] != array2[j])
			{
				if (array[j] < array2[j])
				{
					result = true;
					break;
				}
				if (array[j] > array2[j])
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns source itself when it already has the length, else a new array with spaces after the
	/// copied chars; every caller here passes the larger of two lengths, so nothing is cut.
	/// </summary>
	private static char[] PadTo(char[] source, int length)
	{
		if (source.Length == length)
		{
			return source;
		}
		char[] array = new char[length];
		int num = Math.Min(source.Length, length);
		for (int i = 0; i < num; i++)
		{
			array[i] = source[i];
		}
		for (int j = num; j < array.Length; j++)
		{
			array[j] = ' ';
		}
		return array;
	}

	/// <summary>
	/// Lets a string be assigned directly; the result's length equals the string's.
	/// </summary>
	public static implicit operator FixedLengthString(string a)
	{
		return new FixedLengthString(a);
	}

	/// <summary>
	/// Returns the full buffer, trailing spaces included; ToTrimmedString drops them.
	/// </summary>
	public override string ToString()
	{
		return new string(buffer);
	}
}
