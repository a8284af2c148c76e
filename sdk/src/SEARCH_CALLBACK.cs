/*
 * Enumerates search-side callback kinds, from connection and recorded date loading through frames,
 * event, text-in and GPS queries, and clip copy and archive results, to player command begin and
 * end. No member has an explicit value, so the values count up from 0 in declaration order.
 * MAX_LISTENER, the last member, therefore equals the 48 members before it.
 */
namespace sdk
{
    public enum SEARCH_CALLBACK
    {
        ON_CONNECTED_SEARCH,    
        ON_DISCONNECTED_SEARCH, 
        ON_RECORDED_DATE_LOADED, 
        ON_RECORDED_TIMEHOUR_LOADED,

        ON_RECORDED_TIMEMINUTE_LOADED,
        ON_RECORDED_TIMEMINUTE_IDR_LOADED, 
        /// <summary>
        /// ON_FRAME_LOADED is 6 and ON_NO_FRAME_LOADED is 7, since blank lines do not affect the
        /// numbering.
        /// </summary>
        ON_FRAME_LOADED,              
        ON_NO_FRAME_LOADED,           
        
        ON_CHANGED_SEARCH_MODE,       
        ON_RECEIVE_EVENT_QUERY_RESULT, 

        ON_PLAY_SPEED_CHANGED,        
        ON_CHANGED_SEGMENT,

        ON_RECEIVE_CLIPCOPY_SCOPE_LIST,     
        ON_RECEIVE_CLIPCOPY_CANCEL,         
        ON_RECEIVE_CLIPCOPY_MEASURE_SIZE,     
        ON_RECEIVE_CLIPCOPY_SIZE,             
        ON_RECEIVE_CLIPCOPY,                
        ON_RECEIVE_CLIPCOPY_GET_ENABLE_CHANNEL,

        ON_RECEIVE_MINIBANK_PROGRESS,

        ON_RECEIVE_FINDING_IDR_EVENT_TIME,    
        ON_RECEIVE_TEXTIN_QUERY_RESULT,     
        ON_RECEIVE_TEXTIN,
        ON_RECEIVE_GPS_DATA,
        ON_RECEIVE_GPS_DATA_BY_GPS_EVENT,
        ON_RECEIVE_GPS_DATA_LIST,
        ON_RECEIVE_GPS_DATA_LIST_BY_GPS_EVENT,
        ON_RECEIVE_GPS_DATA_MEASURE_RESULT,
        ON_RECEIVE_GPS_EXPORT_CANCEL_RESULT,
        ON_RECEIVE_GPS_LOCATION_SEARCH_RESULT,
        ON_RECEIVE_G2_GPS_LOCATION_SEARCH_RESULT,
        /// <summary>
        /// ON_RECEIVE_END_OF_PLAY is 30.
        /// </summary>
        ON_RECEIVE_END_OF_PLAY,

        ON_RECEIVE_SEGMENT_SPOT,

        ON_RECEIVE_DATE_SCOPE,

        ON_RECEIVE_CLIPCOPY_ARCHIVE_CREATE_RESULT,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_DELETE_RESULT,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_LIST,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_DATA,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_DATA_ERROR,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_CANCEL,
        ON_RECEIVE_CLIPCOPY_ARCHIVE_MEASURE_SIZE_RESULT,

        ON_RECEIVE_OVERWRITE_PROTECTION_LIST,
        ON_RECEIVE_LOCAL_DATE_TIME,

        ON_RECEIVE_CLIPCOPY_DATA,
        ON_RECEIVE_CLIPCOPY_READ_DATA,

        ON_RECEIVE_GET_ROLLBACK_INFO,

        ON_RECEIVE_CLIPCOPY_COMPLETED,

        ON_RECEIVE_PLAYER_COMMAND_BEGIN,
        ON_RECEIVE_PLAYER_COMMAND_END,

        /// <summary>
        /// Adding a member anywhere before this one shifts every later value and raises
        /// MAX_LISTENER by one.
        /// </summary>
        MAX_LISTENER
    }
}
