// Stand-in for the BELBEVIO back end that IApiClient and IPushApiClient call: serves their routes
// under /v1 from the accounts in accounts.json, keeping issued tokens, changed passwords, reset
// tokens and push registrations in memory for the run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public enum AuthStatus
    {
        Ok,
        Wgp,
        NoReferenceNumber,
        Unauthorized
    }

    public record Note(DateTimeOffset Time, string Title, string Message);

    public class Account
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public AuthStatus Status { get; set; }
        public List<Note> Notifications { get; set; }
        public JsonArray Timeline { get; set; }
    }

    public record Session(Account Account, string AccessToken, string RefreshToken, DateTime Until);

    public record AuthBody(string Email, string Password);
    public record RefreshBody(string RefreshToken);
    public record PasswordBody(string CurrentPassword, string NewPassword);
    public record NotificationBody(string LocaleCode, DateTimeOffset LastRequest);
    public record ForgotBody(string Email, DateTimeOffset DateOfBirth);
    public record AnswerBody(string ResetToken, string ChallengeResponse);
    public record ResetBody(string ResetToken, string NewPassword);
    public record RegisterBody(bool IsUnRegister, string Email, string Jwt, string InstallId, bool IsAndroid);

    /// <summary>
    /// What one run of the server knows; a new start begins again from accounts.json.
    /// </summary>
    public class State
    {
        public List<Account> Accounts { get; set; }
        public ConcurrentDictionary<string, Session> Access { get; } = new();
        public ConcurrentDictionary<string, Account> Refresh { get; } = new();
        /// <summary>Tokens from /user/forgotpassword, good for the question or the e-mail.</summary>
        public ConcurrentDictionary<string, Account> Asked { get; } = new();
        /// <summary>Tokens that /user/resetpassword/finish takes.</summary>
        public ConcurrentDictionary<string, Account> Resets { get; } = new();
        public ConcurrentDictionary<string, RegisterBody> Push { get; } = new();
        /// <summary>Where the e-mails that the server would send are printed.</summary>
        public TextWriter Mail { get; set; } = Console.Out;
    }

    public static class Server
    {
        const int TokenSeconds = 3600;

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            var state = new State
            {
                Accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")), options)
            };
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            var v1 = app.MapGroup("/v1");

            Account Find(string email) =>
                state.Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

            IResult Issue(Account account)
            {
                var session = new Session(account, NewToken(), NewToken(), DateTime.UtcNow.AddSeconds(TokenSeconds));
                state.Access[session.AccessToken] = session;
                state.Refresh[session.RefreshToken] = account;
                return Results.Json(new
                {
                    access_token = session.AccessToken,
                    refreshToken = session.RefreshToken,
                    expires_in = TokenSeconds,
                    token_type = "Bearer",
                    Status = (int)account.Status
                });
            }

            IResult Authorized(HttpRequest request, Func<Session, IResult> handle)
            {
                var header = request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && state.Access.TryGetValue(header.Substring(7), out var session) && session.Until > DateTime.UtcNow
                    ? handle(session)
                    : Results.Unauthorized();
            }

            string KeepToken(Account account, ConcurrentDictionary<string, Account> tokens)
            {
                var token = NewToken();
                tokens[token] = account;
                return token;
            }

            v1.MapPost("/auth", (AuthBody args) =>
                Find(args.Email) is Account account && account.Password == args.Password
                    ? Issue(account)
                    : Results.Json(new { Status = (int)AuthStatus.Unauthorized }));

            v1.MapPost("/auth/refresh", (RefreshBody args) =>
                state.Refresh.TryRemove(args.RefreshToken ?? "", out var account) ? Issue(account) : Results.Unauthorized());

            v1.MapGet("/user/info", (HttpRequest request) => Authorized(request, session =>
                Results.Json(new { session.Account.FirstName, session.Account.LastName, session.Account.Email })));

            v1.MapPost("/user/updatepassword", (HttpRequest request, PasswordBody args) => Authorized(request, session =>
            {
                if (session.Account.Password != args.CurrentPassword)
                {
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                }
                if (!IsStrong(args.NewPassword))
                {
                    return Results.BadRequest();
                }
                session.Account.Password = args.NewPassword;
                return Results.Ok();
            }));

            v1.MapPost("/user/signout", (HttpRequest request) => Authorized(request, session =>
            {
                state.Access.TryRemove(session.AccessToken, out _);
                state.Refresh.TryRemove(session.RefreshToken, out _);
                return Results.Ok();
            }));

            v1.MapGet("/timeline", (HttpRequest request) => Authorized(request, session => Results.Json(session.Account.Timeline)));

            v1.MapPost("/notifications", (HttpRequest request, NotificationBody args) => Authorized(request, session =>
                Results.Json(session.Account.Notifications.Where(n => n.Time > args.LastRequest).OrderBy(n => n.Time).Select(n => new { n.Title, n.Message }))));

            v1.MapGet("/auth/sat/timeline", (HttpRequest request) => Authorized(request, session => Results.Json(new { accessToken = NewToken() })));

            v1.MapPost("/user/forgotpassword", (ForgotBody args) =>
                Find(args.Email) is Account account && account.DateOfBirth.Date == args.DateOfBirth.DateTime.Date
                    ? Results.Json(new { Success = true, ResetToken = KeepToken(account, state.Asked), ChallengeQuestion = account.Question })
                    : Results.Json(new { Success = false }));

            v1.MapPost("/user/resetpassword/question", (AnswerBody args) =>
                state.Asked.TryGetValue(args.ResetToken ?? "", out var account)
                    && string.Equals(args.ChallengeResponse?.Trim(), account.Answer, StringComparison.OrdinalIgnoreCase)
                    && state.Asked.TryRemove(args.ResetToken, out _)
                    ? Results.Json(new { Success = true, ResetToken = KeepToken(account, state.Resets) })
                    : Results.Json(new { Success = false }));

            v1.MapPost("/user/resetpassword/requestemail", (HttpRequest request, ResetBody args) =>
            {
                if (!state.Asked.TryRemove(args.ResetToken ?? "", out var account))
                {
                    return Results.BadRequest();
                }
                var token = KeepToken(account, state.Resets);
                lock (state.Mail)
                {
                    state.Mail.WriteLine($"[mail] To: {account.Email}\n[mail] Subject: Reset your password\n"
                        + $"[mail] Dear {account.FirstName}, choose a new password at {request.Scheme}://{request.Host}/resetpassword?token={token}\n"
                        + $"[mail] Reset token: {token}");
                    state.Mail.Flush();
                }
                return Results.Ok();
            });

            v1.MapPost("/user/resetpassword/finish", (ResetBody args) =>
            {
                if (!IsStrong(args.NewPassword) || !state.Resets.TryRemove(args.ResetToken ?? "", out var account))
                {
                    return Results.BadRequest();
                }
                account.Password = args.NewPassword;
                return Results.Ok();
            });

            v1.MapPost("/report/download/withjwt", (HttpRequest request) => Authorized(request, session => Report(session.Account)));

            v1.MapPost("/push/registration", (RegisterBody args) =>
            {
                if (args.IsUnRegister)
                {
                    state.Push.TryRemove(args.InstallId ?? "", out _);
                }
                else
                {
                    state.Push[args.InstallId ?? ""] = args;
                }
                return Results.Ok();
            });

            return app;
        }

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

        static bool IsStrong(string password) =>
            password?.Length >= 8 && password.Any(char.IsUpper) && password.Any(char.IsLower) && password.Any(char.IsDigit);

        /// <summary>
        /// The HTML report of the account's completed evaluation.
        /// </summary>
        static IResult Report(Account account)
        {
            var evaluation = account.Timeline.FirstOrDefault(t => (string)t["Status"] == "Complete");
            if (evaluation == null)
            {
                return Results.NotFound();
            }
            string E(JsonNode node) => WebUtility.HtmlEncode(node?.ToString());
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Evaluation report</title></head><body>");
            html.Append($"<h1>{E(evaluation["Description"])}</h1><p>{WebUtility.HtmlEncode(account.FirstName + " " + account.LastName)}</p>");
            html.Append($"<p>Reference number: {E(evaluation["ReferenceNumber"])}<br>Evaluation type: {E(evaluation["EvalType"])}<br>Updated: {E(evaluation["DateUpdated"])}</p>");
            foreach (var item in evaluation["Items"].AsArray())
            {
                html.Append($"<h2>{E(item["Title"])}</h2><p>{E(item["Description"])}</p>");
                foreach (var institution in item["Documents"]?["Institutions"]?.AsArray() ?? new JsonArray())
                {
                    html.Append($"<h3>{E(institution["Name"])} ({E(institution["Country"])})</h3><table><tr><th>Document</th><th>Credential</th><th>Year</th><th>Status</th></tr>");
                    foreach (var document in institution["Documents"]?.AsArray() ?? new JsonArray())
                    {
                        html.Append($"<tr><td>{E(document["Name"])}</td><td>{E(document["CredentialName"])}</td><td>{E(document["YearAwarded"])}</td><td>{E(document["Status"])}</td></tr>");
                    }
                    html.Append("</table>");
                }
            }
            html.Append("</body></html>");
            return Results.Content(html.ToString(), "text/html; charset=utf-8");
        }
    }
}
