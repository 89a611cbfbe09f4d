using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BRITEZA.PlatformControl.Util
{
	/// <summary>
	/// Represents a single node in a parsed VDF document.
	/// A node is either a leaf (has Value, Children is empty) or
	/// a block (has Children, Value is null).
	/// </summary>
	public sealed class VdfNode
	{
		/// <summary>
		/// Keys compare case-insensitively, so "Name" and "name" are one entry. A repeated key in
		/// the input keeps only the last value.
		/// </summary>
		public Dictionary<string, VdfNode> Children { get; } = new(StringComparer.OrdinalIgnoreCase);
		public string Value { get; set; }

		/// <summary>Child lookup by key. Returns an empty node if not found.</summary>
		public VdfNode this[string key] =>
			Children.TryGetValue(key, out VdfNode child) ? child : new VdfNode();

		/// <summary>
		/// Attempts to get a child node. Returns false when the key is absent.
		/// </summary>
		public bool TryGetChild(string key, out VdfNode node) => Children.TryGetValue(key, out node);

		/// <summary>Returns the Value of a child node, or null if absent.</summary>
		public string GetString(string key) =>
			Children.TryGetValue(key, out VdfNode child) ? child.Value : null;

		/// <summary>
		/// Foreach-compatible enumeration over child entries.
		/// Usage: foreach (var (key, node) in vdf.EnumerateChildren())
		/// </summary>
		public IEnumerable<KeyValuePair<string, VdfNode>> EnumerateChildren() => Children;
	}

	/// <summary>
	/// Turns text made of "key" "value" and "key" { ... } pairs into a VdfNode tree under an
	/// unnamed root node.
	/// </summary>
	public static class VdfParser
	{
		// ── Public entry points ──────────────────────────────────────────────

		public static VdfNode ParseFile(string path) =>
			Parse(File.ReadAllText(path, Encoding.UTF8));

		/// <summary>
		/// Top-level pairs are read until the input ends. A "{" or "}" where a top-level key is
		/// expected throws FormatException.
		/// </summary>
		public static VdfNode Parse(string text)
		{
			var tok = new Tokenizer(text);
			var root = new VdfNode();

			while (tok.Peek() != null)
			{
				string key = tok.NextString();
				if (key == null) break;

				if (tok.Peek() == "{")
				{
					// The "{" is consumed here because ParseBlock starts on the first key inside
					// the block.
					tok.Next();
					root.Children[key] = ParseBlock(tok);
				}
				else
				{
					// A key with nothing after it at the end of the input throws "Unexpected end
					// of input".
					string value = tok.NextStringRequired();
					root.Children[key] = new VdfNode { Value = value };
				}
			}

			return root;
		}

		// ── Block parser ─────────────────────────────────────────────────────

		private static VdfNode ParseBlock(Tokenizer tok)
		{
			var node = new VdfNode();

			// Reads pairs until the matching "}". If the input ends first, the pairs read so far
			// are returned without error.
			while (true)
			{
				string key = tok.Peek();
				if (key == null) break;

				if (key == "}")
				{
					tok.Next();
					break;
				}

				// A "{" where a key is expected throws FormatException here.
				key = tok.NextStringRequired();

				if (tok.Peek() == "{")
				{
					tok.Next();
					node.Children[key] = ParseBlock(tok);
				}
				else
				{
					string value = tok.NextStringRequired();
					node.Children[key] = new VdfNode { Value = value };
				}
			}

			return node;
		}

		// ── Tokenizer ────────────────────────────────────────────────────────

		private sealed class Tokenizer
		{
			private readonly string _src;
			private int _pos;

			public Tokenizer(string src) => _src = src;

			/// <summary>
			/// Reads one token and then rewinds. Nothing is cached, so every Peek rescans from
			/// _pos.
			/// </summary>
			public string Peek()
			{
				int save = _pos;
				string tok = ReadToken();
				_pos = save;
				return tok;
			}

			public string Next() => ReadToken();

			public string NextString()
			{
				string tok = ReadToken();
				if (tok == null) return null;
				if (tok == "{" || tok == "}")
					throw new FormatException($"Unexpected token while expecting a string: {tok}");
				return tok;
			}

			public string NextStringRequired()
			{
				string tok = ReadToken();
				if (tok == null)
					throw new FormatException("Unexpected end of input.");
				if (tok == "{" || tok == "}")
					throw new FormatException($"Unexpected token while expecting a string: {tok}");
				return tok;
			}

			private void SkipWhitespaceAndComments()
			{
				while (true)
				{
					while (_pos < _src.Length && char.IsWhiteSpace(_src[_pos]))
						_pos++;

					// A comment starts with "//" and runs to the end of the line. A single "/" is
					// treated as the start of an unquoted token.
					if (_pos < _src.Length && _src[_pos] == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '/')
					{
						while (_pos < _src.Length && _src[_pos] != '\n') _pos++;
					}
					else break;
				}
			}

			private string ReadToken()
			{
				SkipWhitespaceAndComments();
				if (_pos >= _src.Length) return null;

				char c = _src[_pos];

				if (c == '{' || c == '}')
				{
					_pos++;
					return c.ToString();
				}

				if (c == '"') return ReadQuoted();

				return ReadUnquoted();
			}

			/// <summary>
			/// If the closing quote is missing, everything up to the end of the input is returned.
			/// </summary>
			private string ReadQuoted()
			{
				_pos++; // skip opening '"'
				var sb = new StringBuilder();

				while (_pos < _src.Length)
				{
					char c = _src[_pos++];
					if (c == '"') break;

					// A backslash keeps the next character literally, with no escape translation.
					// For example, a\\b gives a\b, \" gives " and \n gives n.
					if (c == '\\' && _pos < _src.Length)
					{
						sb.Append(_src[_pos]);
						_pos++;
					}
					else
					{
						sb.Append(c);
					}
				}

				return sb.ToString();
			}

			/// <summary>
			/// An unquoted token runs until whitespace or a brace, and any quote inside it is kept.
			/// For example, abc"d stays abc"d.
			/// </summary>
			private string ReadUnquoted()
			{
				int start = _pos;
				while (_pos < _src.Length &&
					   !char.IsWhiteSpace(_src[_pos]) &&
					   _src[_pos] != '{' && _src[_pos] != '}')
				{
					_pos++;
				}
				return _src[start.._pos];
			}
		}
	}
}
