/*
 * A plain data holder that carries one token string and has no behaviour of its own.
 */
namespace Networking
{
    public class AblyTokenModel
    {
        public string Token { get; set; }
    }
}
