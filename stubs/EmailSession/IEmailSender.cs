// Stand-in that replaces the maker's mail library (not served by any registry).
namespace EmailSessionNamespace
{
    public interface IEmailSender<T>
    {
        Task SendEmailAsync(string subject, string body, T settings);
    }
}
