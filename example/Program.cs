using QRCODE_DAL;
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- FROM TO: prints the QR mail subject and the mail server, then
    /// each eligible badge holder of the range not yet in the sent list, and records it as sent.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                Console.WriteLine("Objet : " + DataAccesLayerManager.GetParamQRCODE().OBJET_MAIL);
                var mail = DataAccesLayerManager.GetMailParam();
                Console.WriteLine($"Serveur : {mail.HOST}:{mail.Port} ({mail.FromEmail})");
                var sent = DataAccesLayerManager.GetIndividuQrcodeSended().Select(i => i.NumBadge).ToList();
                foreach (var indiv in DataAccesLayerManager.GetIndividuEligible(int.Parse(args[0]), int.Parse(args[1])).Where(i => !sent.Contains(i.NumBadge)))
                {
                    Console.WriteLine($"{indiv.NumBadge} {indiv.Nom} {indiv.Prenom} {indiv.ResponsableMail}");
                    DataAccesLayerManager.AddIndividuQrcodeSended(indiv);
                }
                return 0;
            }
            catch (DataAccesLayerException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
