namespace LanleRia.Models
{
    public class LogOnModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
        public string Ltype { get; set; }
    }
}
