/*
 * Builds JSON text bit by bit through chained calls. Begin and End pairs open and close objects
 * and arrays, while Field, Null and Value append members. A stack holds one flag per open scope
 * that records whether the scope still awaits its first member. Separator uses that flag to put a
 * comma before every member except the first. Callers must balance the Begin and End calls, and
 * ToString returns the text written so far.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// Hand-written JSON. Number formatting is the invariant one: a comma-decimal
// culture must not be able to corrupt the payload.
namespace Telemetry
{
	internal sealed class TelemetryJsonWriter
	{
		private readonly StringBuilder _builder = new StringBuilder();
		private readonly Stack<bool> _awaitingFirst = new Stack<bool>();  // parallel to the open scopes

		public TelemetryJsonWriter BeginObject(string name = null)
		{
			Open(name, '{');
			return this;
		}

		public TelemetryJsonWriter EndObject()
		{
			// Stack.Pop throws InvalidOperationException if no scope is open, so an unmatched End
			// call fails rather than writing a stray bracket.
			_awaitingFirst.Pop();
			_builder.Append('}');
			return this;
		}

		public TelemetryJsonWriter BeginArray(string name = null)
		{
			Open(name, '[');
			return this;
		}

		public TelemetryJsonWriter EndArray()
		{
			_awaitingFirst.Pop();
			_builder.Append(']');
			return this;
		}

		public TelemetryJsonWriter Field(string name, string value)
		{
			Separator();  
			WriteName(name);  
			// A null value is written as "" and not as JSON null; Null is the way to write a null.
			WriteString(value ?? string.Empty);
			return this;
		}

		public TelemetryJsonWriter Field(string name, long value)
		{
			Separator();  
			WriteName(name);  
			// The invariant culture keeps output to digits and a leading minus, e.g. -1234 becomes
			// -1234 with no group separators.
			_builder.Append(value.ToString(CultureInfo.InvariantCulture));
			return this;
		}

		public TelemetryJsonWriter Field(string name, bool value)
		{
			Separator();  
			WriteName(name);  
			_builder.Append(value ? "true" : "false");
			return this;
		}

		public TelemetryJsonWriter Null(string name)
		{
			Separator();  
			WriteName(name);  
			_builder.Append("null");
			return this;
		}

		public TelemetryJsonWriter Value(string value)
		{
			// Value writes an unnamed string, for use as an array element.
			Separator();  
			WriteString(value ?? string.Empty);
			return this;
		}

		public override string ToString()
		{
			return _builder.ToString();
		}

		private void Open(string name, char bracket)
		{
			// The comma is decided before the new scope's flag is pushed, so a nested object
			// counts as a member of its parent.
			Separator();
			if ( name != null )
				WriteName(name);
			_builder.Append(bracket);
			_awaitingFirst.Push(true);
		}

		private void Separator()
		{
			// At top level there is no scope, so nothing is written and no comma appears.
			if ( _awaitingFirst.Count == 0 )
				return;
			// Worked trace: after {, the first Field flips true to false and writes no comma, and
			// the second appends one, giving {"a":1,"b":2}.
			if ( _awaitingFirst.Peek() )
			{
				_awaitingFirst.Pop();
				_awaitingFirst.Push(false);
				return;
			}
			_builder.Append(',');
		}

		private void WriteName(string name)
		{
			WriteString(name);
			_builder.Append(':');
		}

		private void WriteString(string value)
		{
			_builder.Append('"');
			foreach ( char c in value )
			{
				switch ( c )
				{
				case '"':  _builder.Append("\\\""); break;
				case '\\': _builder.Append("\\\\"); break;
				case '\n': _builder.Append("\\n");  break;
				case '\r': _builder.Append("\\r");  break;
				case '\t': _builder.Append("\\t");  break;
				default:
					if ( c < ' ' )
						_builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					else
						_builder.Append(c);
					break;
				}
			}
			_builder.Append('"');
		}
	}
}
