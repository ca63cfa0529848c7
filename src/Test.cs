/*
 * Generates test data for one user: a shell script that copies one sample Ogg file to numbered
 * names, and a matching SQL script of INSERT rows. There is one pair per hour on each of the first
 * 28 days of every month from 2012 to 2017. Each SQL line ends with a comment naming a wave file
 * with that hour's date and a random minute and second.
 */
using System;
using System.IO;

public class Test
{
    public static void Main(string[] args)
    {
        if (args.Length != 1) {
            Console.WriteLine("USAGE: Test {user_id}");
            return;
        }

        // Throws FormatException if the argument is not an integer.
        int userId = int.Parse(args[0]);
        
        // ファイルを操作する
        var writerSh = new StreamWriter(@"D:\cp.sh");
        var writerSql = new StreamWriter(@"D:\Insert.sql");

        var random = new Random();
        var count = 0;
        // 6 years × 12 months × 28 days × 24 hours gives 48384 files, named rec_00000 to
        // rec_48383; D5 pads the number to five digits.
        for (int year = 2012; year < 2018; year++) {
            for (int month = 1; month < 13; month++) {
                for (int day = 1; day < 29; day++) {
                    for (int hour = 0; hour < 24; hour++) {
                        // Values 0 to 59, for the minute and the second in the wave file name below.
                        var minute = random.Next(60);
                        var second = random.Next(60);

                        // DESTファイル名
                        var fileName = "rec_" + count.ToString("D5") + ".ogg";

                        writerSh.WriteLine(@"cp /elvanix/test.ogg /elvanix/rec/rec_" + count.ToString("D5") + ".ogg");

                        // UploadFileをInsertするSQLを吐き出す
                        writerSql.WriteLine("INSERT INTO `uploaded_files` (user_id, filepath, filename, filesize, length, recorded, computer_user, called_id_name, called_id_number, account_name, status, chank_count, created, modified) VALUES (" + userId + ",'/elvanix/rec/" + fileName + "','" + fileName + "',30880,5,'2012-12-02 02:49:14','user','8505','','6510@116613',0,2,'2012-12-02 02:49:36','2012-12-02 02:49:36');" + " -- copy test.wav rec_" + year + "-" + month.ToString("D2") + "-" + day.ToString("D2") + "-" + hour.ToString("D2")  + "-" + minute.ToString("D2") + "-" + second.ToString("D2") + "-hoge-FONCallTo03-050000000-test.wav");

                        count++;
                    }
                }
            }
        }
        writerSh.Close();
        writerSql.Close();
    }
}
