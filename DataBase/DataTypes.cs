#region Using Statements

using System;

#endregion

namespace DataBase
  {
  /// <summary>
  /// This delegate receives the failing exception along with the database object that ran the
  /// command.
  /// </summary>
  public delegate void CommandExceptionDelegate( Exception Ex, DBCommon DB );

  /// <summary>Defines the query type</summary>
  [Flags]
  public enum DBQueryType : uint
    {
    /// <summary>An uknown type</summary>
    Unknown = 0,
    /// <summary>A select</summary>
    Select = 2,
    /// <summary>A describe</summary>
    Describe = 4,
    /// <summary>A show</summary>
    Show = 8,
    /// <summary>An explain</summary>
    Explain = 16,
    /// <summary>An insert</summary>
    Insert = 32,
    /// <summary>An update</summary>
    Update = 64,
    /// <summary>A delete</summary>
    Delete = 128,
    /// <summary>A lock</summary>
    Lock = 256,
    /// <summary>An unlock</summary>
    Unlock = 512,
    /// <summary>A replace</summary>
    Replace = 1024,
    /// <summary>A stored procedure</summary>
    StoredProcedure = 2048,
    /// <summary>All queries that select any record</summary>
    AllSelects = Select | Describe | Show | Explain,
    /// <summary>All queries know to act on records</summary>
    AllUpdates = Insert | Update | Delete | Lock | Unlock | Replace,
    /// <summary>All query types</summary>
    AllTypes = AllSelects | AllUpdates | StoredProcedure
    }

  /// <summary>Defines an enumeration of database data types used to assign to columns</summary>
  public enum DBDataType : int
    {
    /// <summary>A binary string</summary>
    Binary = 2,
    /// <summary>A bit enum (MySQL)</summary>
    Boolean = 3,
    /// <summary>A signed byte cell</summary>
    Byte = 4,
    /// <summary>A date cell</summary>
    Date = 5,
    /// <summary>A date and time cell</summary>
    DateTime = 6,
    /// <summary>A decimal number cell</summary>
    Decimal = 7,
    /// <summary>An unsigned byte cell</summary>
    UByte = 25,
    /// <summary>A double decimal number cell</summary>
    Double = 8,
    /// <summary>An enumeration cell</summary>
    Enum = 9,
    /// <summary>A float decimal number cell</summary>
    Float = 10,
    /// <summary>A geometry cell</summary>
    Geometry = 11,
    /// <summary>A short integer cell</summary>
    Int16 = 12,
    /// <summary>A medium integer cell</summary>
    Int24 = 13,
    /// <summary>A long integer cell</summary>
    Int32 = 14,
    /// <summary>A very long integer cell</summary>
    Int64 = 15,
    /// <summary>A long size binary string cell</summary>
    LongBinary = 16,
    /// <summary>A medium sized binary string cell</summary>
    MediumBinary = 17,
    /// <summary>A new-type decimal number cell</summary>
    NewDecimal = 18,
    /// <summary>A set cell</summary>
    Set = 19,
    /// <summary>An alphanumeric string cell</summary>
    String = 20,
    /// <summary>A time cell</summary>
    Time = 22,
    /// <summary>A timestamp cell</summary>
    TimeStamp = 23,
    /// <summary>A tiny size binary string cell</summary>
    TinyBinary = 24,
    /// <summary>An unsigned short integer cell</summary>
    UInt16 = 26,
    /// <summary>An unsigned medium integer cell</summary>
    UInt24 = 27,
    /// <summary>An unsigned long integer cell</summary>
    UInt32 = 28,
    /// <summary>An unsigned very long integer cell</summary>
    UInt64 = 29,
    /// <summary>An alphanumeric string cell that can be null</summary>
    VarChar = 30,
    /// <summary>An alphanumeric string cell of varible length that can be null</summary>
    VarString = 31,
    /// <summary>An XML string</summary>
    Xml = 32,
    /// <summary>An ANSI alphanumeric string cell</summary>
    AnsiString = 0,
    /// <summary>An ANSI alphanumeric fixed-length string cell</summary>
    AnsiStringFixedLenth = 1,
    /// <summary>An alphanumeric fixed-length string cell</summary>
    StringFixedLength = 21,
    /// <summary>A year cell</summary>
    Year = 33,
    }
  }
