/*
 * A code and message pair with one parameter, all strings.
 */
namespace DranoZo.Models
{
    public class ResponseMessage
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string Parameter { get; set; }
    }

}
