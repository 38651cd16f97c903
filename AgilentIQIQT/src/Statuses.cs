using System;

namespace Agilent.IQ.IQT
{
    /// <summary>
    /// Completion status of a qualification run
    /// </summary>
    public enum CompletionStatus
    {
        /// <summary>
        /// Qualification run completed and all tests are passed
        /// </summary>
        Pass = 0,

        /// <summary>
        /// Qualification run completed and all tests either passed or skipped
        /// </summary>
        PassWithException,

        /// <summary>
        /// Qualification run completed with fail occurred in one or more tests
        /// </summary>
        Fail,

        /// <summary>
        /// Qualification run is completed with user selected option to abort when fail occurs
        /// </summary>
        Aborted,

        /// <summary>
        /// User aborted qualification.  
        /// </summary>
        UserAborted,

        /// <summary>
        /// Qualification run not completed (abnormal termination) due to an exception, e.g., product resource not found
        /// </summary>
        None
    };

    /// <summary>
    /// Progress status of a test group. We need this status only when we are interested to know only the started and completed status.
    /// Other progress statuses are irrelevant.
    /// </summary>
    internal enum ProgressStatus
    {
        /// <summary>
        /// Test group is not started and is not in a queue yet to run
        /// </summary>
        NotStarted,

        /// <summary>
        /// Test group is started but not is not yet in progress
        /// </summary>
        Started,

        /// <summary>
        /// Test group is in progress
        /// </summary>
        InProgress,

        /// <summary>
        /// Test group is finished running its assigned tests
        /// </summary>
        Finished
    };

    /// <summary>
    /// Qualification status can be "PASS" / "FAIL" / "ABORTED" / "PASSWITHEXCEPTION"
    /// </summary>
    internal enum QualificationStatus
    {
        /// <summary>
        /// NONE comes first so that it is the default value. It marks a run that produced no status
        /// and is not converted into a CompletionStatus.
        /// </summary>
        NONE, //Added for error handling, when there is exception in qual, we dont get any status
        /// <summary>
        /// The names PASS, FAIL, ABORTED and PASSWITHEXCEPTION must keep matching CompletionStatus
        /// member names, ignoring case, for the parse in Product to succeed.
        /// </summary>
        PASS,
        FAIL,
        ABORTED,
        PASSWITHEXCEPTION
    }
}
