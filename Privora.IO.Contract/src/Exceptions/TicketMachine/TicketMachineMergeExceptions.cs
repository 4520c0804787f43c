/*
 * Error records for merging spreadsheet and journey files. They derive from a plain abstract base,
 * not from System.Exception, so they are objects that cannot be thrown. Each one holds a filename,
 * and the subclasses build their text by overriding Message with a getter only. Setting Message on
 * such a subclass writes to the base auto-property, but reading it still returns the formatted
 * text. The cell errors keep row, column and value in protected fields, so their subclasses can
 * reword the message.
 */
namespace Privora.IO.Contract.Exceptions.TicketMachine
{
    #region Base
    // ReSharper disable once ClassNeverInstantiated.Global
    public abstract class BaseException
    {
        // ReSharper disable once MemberCanBeProtected.Global
        public string Filename { get; set; }

        /// <summary>
        /// Virtual so that subclasses can compute the text. On BaseException itself it is a plain
        /// stored string.
        /// </summary>
        public virtual string Message { get; set; }

        protected BaseException(string filename)
        {
            Filename = filename;
        }
    }

    public abstract class ExcelException : BaseException
    {
        public string SheetName { get; set; }

        protected ExcelException(string filename, string sheetName)
            : base(filename)
        {
            // Every "$" and "'" is removed, so "'Stops$'" becomes "Stops". A null sheetName throws
            // NullReferenceException here.
            SheetName = sheetName.Replace("$", string.Empty).Replace("'", string.Empty);
        }
    }

    public class InvalidCellException : ExcelException
    {
        protected string CellName;

        protected int Row;

        protected int Col;

        protected string Value;

        public override string Message
        {
            get
            {
                // For example, cell "StageId" on sheet "Stops" at row 7, column 3 with value "x"
                // gives: "Problem with [StageId] at [Stops] sheet. Column: 3 ,Row: 7, Value: [x]".
                // Column is printed before Row, although the constructor takes row first.
                return string.Format("Problem with [{0}] at [{1}] sheet. Column: {2} ,Row: {3}, Value: [{4}]", CellName, SheetName, Col, Row,
                    Value);
            }
        }

        /// <summary>
        /// The row comes before the column in the parameter list. Callers that swap them get the
        /// two labels swapped in the message.
        /// </summary>
        public InvalidCellException(string filename, string sheetName, string cellName, int row, int col, string value)
            : base(filename, sheetName)
        {
            CellName = cellName;
            Row = row;
            Col = col;
            Value = value;
        }
    }

    public class InvalidNaptanCodeException : InvalidCellException
    {
        public override string Message
        {
            get
            {
                return string.Format("non-NaPTAN Code at [{0}] sheet. Column: {1} ,Row: {2}, Value: [{3}]", SheetName, Col, Row,
                    Value);
            }
        }
        /// <summary>
        /// Passes an empty cell name to the base, and the overriding message leaves the cell name
        /// out.
        /// </summary>
        public InvalidNaptanCodeException(string filename, string sheetName, int row, int col, string value)
            : base(filename, sheetName, string.Empty, row, col, value)
        {
        }
    }

    public class InvalidStageIdException : InvalidCellException
    {
        public override string Message
        {
            get
            {
                return string.Format("Invalid StageId at [{0}] sheet. Column: {1} ,Row: {2}, Value: [{3}]. We will ignore row and column related to this stage Id.", SheetName, Col, Row,
                    Value);
            }
        }
        public InvalidStageIdException(string filename, string sheetName, int row, int col, string value)
            : base(filename, sheetName, string.Empty, row, col, value)
        {
        }
    }

    public class DuplicateNaptanCodeException : InvalidCellException
    {
        public override string Message
        {
            get
            {
                return string.Format("Duplicate Naptancode with different stageid at [{0}] sheet. Column: {1} ,Row: {2}, Value: [{3}]. We will ignore row and column related to this naptan code.", SheetName, Col, Row,
                    Value);
            }
        }
        public DuplicateNaptanCodeException(string filename, string sheetName, int row, int col, string value)
            : base(filename, sheetName, string.Empty, row, col, value)
        {
        }
    }

    /// <summary>
    /// Direction is protected so that JourneyPatternMismatchException can reuse it in its own
    /// message.
    /// </summary>
    public class StopListMismatchException : BaseException
    {
        protected string Direction;

        public override string Message
        {
            get
            {
                return "Can not find any Journey Pattern Which is compatible with this stop list. Direction: " + Direction + ".";
            }
        }

        public StopListMismatchException(string filename, string direction)
            : base(filename)
        {
            Direction = direction;
        }
    }

    public class JourneyPatternMismatchException : StopListMismatchException
    {
        private readonly string _jpCode;

        public override string Message
        {
            get
            {
                // The message starts with a leading space, and it names the journey pattern code
                // as well as the direction.
                return " This Journey Pattern [" + _jpCode + "] is not compatible with stop list. Direction: " + Direction + ".";
            }
        }

        public JourneyPatternMismatchException(string filename, string direction, string jpCode) : base(filename, direction)
        {
            _jpCode = jpCode;
        }
    }

    public class TxcNotFoundException : BaseException
    {
        public override string Message
        {
            get
            {
                // The text is built from the inherited Filename, which is the only data this error
                // holds.
                return "Can not find the relevant TransXChange file for " + Filename + ".";
            }
        }
        public TxcNotFoundException(string filename)
            : base(filename)
        {
        }
    }
    #endregion
}
