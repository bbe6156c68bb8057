/*
 * Signature that maps a DriveService row to an int result.
 */
namespace IxdaRex {
    internal delegate int NodeSerializer( DriveService row );
}
