/*
 * Reports a cash collection outcome; a default instance reads as failed, with a null Comment and
 * HasNoConnection false.
 */
namespace Interfaces
{
    public struct EncashResult
    {
        public bool Result { get; set; }
        public string Comment {  get; set; }
        public bool HasNoConnection { get; set; }
    }
}
