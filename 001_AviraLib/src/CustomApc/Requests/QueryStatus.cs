/*
 * Three status values a query request can report: OK is 0, IN_PROGRESS 1, UPLOAD 2.
 */
namespace AviraLib.CustomApc.Requests {
    public enum QueryStatus {
        OK,
        IN_PROGRESS,
        UPLOAD
    }
}
