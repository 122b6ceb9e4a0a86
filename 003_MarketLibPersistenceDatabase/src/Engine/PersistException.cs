/*
 * Exception for a failed persist that carries the offending object, the kind of failure and the
 * field view involved. All three are fixed at construction and read-only afterward.
 */
using System;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    /// <summary>
    /// Failure kinds: a null reference, a missing table attribute, or a not-null or maximum-size
    /// violation.
    /// </summary>
    public enum PersistExceptionType { NullReference, TableAttributeNotFound, NotNull, MaxSize };

    public class PersistException : MException
    {
        private Object objectError;
        public Object ObjectError { get { return objectError; } }
        private PersistExceptionType exceptionType;
        public PersistExceptionType ExceptionType { get { return exceptionType; } }
        private FieldView fieldView;
        public FieldView FieldView { get { return fieldView; } }

        public PersistException(String message, Object objectError, PersistExceptionType exceptionType, FieldView fieldView)
            : base(message)
        {
            this.objectError = objectError;
            this.exceptionType = exceptionType;
            this.fieldView = fieldView;
        }
    }
}
