/*
 * An immutable result of a merge attempt: a status code plus two optional numeric detail codes.
 */
using BCAPI;

using MuseCore.Framework;

namespace MuseCore.merge
{
    public struct IBEMergeResult
    {
        public enum IBEMergeStatusCode
        {

            /// <summary>
            /// Most codes follow HTTP-style numbering: 2xx for success, 4xx for failure, and -1 for
            /// a connection error.
            /// </summary>
            ConnectionError = -1,
            OK = 200,
            EmptyFile = 201,
            Failure = 400,
            CannotParse = 401,
            InvalidLogin = 402,
            FolderDoesNotExist = 403
        }

        public IBEMergeStatusCode code { get; private set; }
        public int specificCode { get; private set; }
        public int subCode { get; private set; }

        /// <summary>
        /// When a detail code is not supplied, it is stored as -1.
        /// </summary>
        public IBEMergeResult(IBEMergeStatusCode code) :
            this(code, -1, -1)
        { }

        public IBEMergeResult(IBEMergeStatusCode code, int specificCode) :
            this(code, specificCode, -1)
        { }

        /// <summary>
        /// Business Catalyst status values are stored by their integer value, so the struct holds
        /// plain ints whatever the source of the code.
        /// </summary>
        public IBEMergeResult(IBEMergeStatusCode code, BCAPI.BCAPI.Status specificCode) :
            this(code, (int)specificCode) { }

        public IBEMergeResult(IBEMergeStatusCode code, BCAPI.BCAPI.Status specificCode, BCAPI.BCAPI.Status subCode) :
            this(code, (int)specificCode, (int)subCode) {}
 
        public IBEMergeResult(IBEMergeStatusCode code, int specificCode, int subCode) : this()
        {
            this.code = code;
            this.specificCode = specificCode;
            this.subCode = subCode;
        }
    }
}
