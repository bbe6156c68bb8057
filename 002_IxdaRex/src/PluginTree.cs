/*
 * Moves values between objects, Type, TypeCode and binary streams. WriteValue picks the writer
 * overload from the value's TypeCode and writes no type tag. The caller must therefore keep each
 * code and pass it to ReadValue, which reads the values back in the same order. ToType maps a code
 * back to its CLR type, and Empty gives null.
 */
using System;
using System.IO;
using IxdaRex;

namespace IxdaRex
{
	public static class PluginTree
	{/// <summary>获得对像的类型枚举</summary>
		/// <summary>
		/// A null item throws NullReferenceException from GetType. For an enum, GetTypeCode gives
		/// the code of its underlying integer type.
		/// </summary>
		public static TypeCode TypeCodeOf(this object item)
		{	return Type.GetTypeCode(item.GetType()); }
		/// <summary>获得类型由枚举描述的类型</summary>
		public static TypeCode TypeCodeOf(this Type type)
		{	return Type.GetTypeCode(type); }
		/// <summary>获得枚举描述的 BCL 类型</summary>
		public static Type ToType(this TypeCode code)
		{switch(code)
			{case TypeCode.Boolean:   return typeof(Boolean);
				case TypeCode.DBNull:   return typeof(DBNull);
				case TypeCode.Byte:     return typeof(Byte);
				case TypeCode.Char:     return typeof(Char );
				case TypeCode.DateTime: return typeof(DateTime);
				case TypeCode.Decimal:  return typeof(Decimal);
				case TypeCode.Double:   return typeof(Double);
				case TypeCode.Empty:    return null;
				case TypeCode.Int16:    return typeof(Int16);
				case TypeCode.Int32:    return typeof(Int32);
				case TypeCode.Int64:    return typeof(Int64);
				case TypeCode.Object:   return typeof(Object);
				case TypeCode.SByte:    return typeof(SByte);
				case TypeCode.Single:   return typeof(Single);
				case TypeCode.String:   return typeof(String);
				case TypeCode.UInt16:   return typeof(UInt16);
				case TypeCode.UInt32:   return typeof(UInt32);
				case TypeCode.UInt64:   return typeof(UInt64);
				// Any code outside the listed ones throws an ArgumentException whose message is
				// built from a looked-up text and the code.
				default: throw new ArgumentException(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(115917), code));}}
		/// <summary>将对像写入流，根据对像的类型使用不同的方法</summary>
		public static void WriteValue(this BinaryWriter writer, object val)
		{var tc = TypeCodeOf(val);
			switch(tc)
			{case TypeCode.Boolean:writer.Write((Boolean)val);break;
				case TypeCode.Byte:writer.Write((Byte)val);break;
				case TypeCode.Char:writer.Write((Char)val);break;
				case TypeCode.Decimal:writer.Write((Decimal)val);break;
				case TypeCode.Double:writer.Write((Double)val);break;
				case TypeCode.Int16:writer.Write((Int16)val);break;
				case TypeCode.Int32:writer.Write((Int32)val);break;
				case TypeCode.Int64:writer.Write((Int64)val);break;
				case TypeCode.SByte:writer.Write((SByte)val);break;
				case TypeCode.Single:writer.Write((Single)val);break;
				// The string passes through a helper before it is written; ReadValue reads it back
				// with ReadString, which expects the length-prefixed form of Write(string).
				case TypeCode.String:writer.Write(BitmapDesigner.IncreaseConfig(val));break;
				case TypeCode.UInt16:writer.Write((UInt16)val);break;
				case TypeCode.UInt32:writer.Write((UInt32)val);break;
				case TypeCode.UInt64:writer.Write((UInt64)val);break;
				default:throw new ArgumentException(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(115954), val.GetType()));}}
		/// <summary>以特定类型的方式读取下一个对像</summary>
		public static object ReadValue(this BinaryReader reader, TypeCode code)
		{switch(code)
			{case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Byte:        return reader.ReadByte();
				case TypeCode.Char:        return reader.ReadChar();
				case TypeCode.Decimal:     return reader.ReadDecimal();
				case TypeCode.Double:      return reader.ReadDouble();
				case TypeCode.Int16:       return reader.ReadInt16();
				case TypeCode.Int32:       return reader.ReadInt32();
				case TypeCode.Int64:       return reader.ReadInt64();
				case TypeCode.SByte:       return reader.ReadSByte();
				case TypeCode.Single:      return reader.ReadSingle();
				case TypeCode.String:      return reader.ReadString();
				case TypeCode.UInt16:      return reader.ReadUInt16();
				case TypeCode.UInt32:      return reader.ReadUInt32();
				case TypeCode.UInt64:      return reader.ReadUInt64();
				default:throw new ArgumentException(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(116017), code));}}}
}
