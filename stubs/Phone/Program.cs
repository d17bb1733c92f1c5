// Starts the app on the phone stand-in and reads the user's taps and typing from standard input,
// one line at a time: "N" taps element N, "N text" types into it (or picks item "text" of a list,
// or sets a date dd/MM/yyyy), 'N ""' empties it, "back" is the phone's back button, "up" the
// navigation bar's back arrow, "quit" ends: the app is sent to sleep, as when it leaves the screen.
using (var phone = new Phone.Phone())
{
    phone.Start();
    Console.Write(phone.Print());
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
        if (Console.IsInputRedirected)
            Console.WriteLine("> " + line);
        if (!phone.Input(line))
            Console.WriteLine("?? " + line);
        Console.Write(phone.Print());
    }
    phone.Do(Xamarin.Forms.Application.Current.SendSleep);
}
