/*
 * Numbers nine entries explicitly, written from 8 down to 0; SIZE is set by hand to 9, one past
 * the highest.
 */
namespace DalsaTor
{
    public enum BIG_SOURCE_NAME
    {     
       MANUAL_MANAGE = 8,
       NS_ARCH_RECORD = 7,
       ADMIN_EVENTS_RECORD = 6,
       CHANGE_BD_RECORD = 5,
       REGISTER_RECORD = 4,
       ARCHIVE_RECORD = 3,
       CURRENT_RECORD = 2,
       DEVICE_INFO = 1,
       CONNECTION_PARAMS = 0,
       SIZE = 9
    }
}
