/*
 * Holds one dialog choice: an icon, a title, info text and an embedded result object, all fixed at
 * construction. ParametrizedDialog makes a button for each action and returns its embed when
 * clicked; a null embed marks cancel.
 */
namespace qualenix.Visual.Installer
{
    using System;
    using System.Drawing;

    public class DialogAction
    {
        Bitmap icon;

        String title;

        String info;

        Object embed;

        public DialogAction(Bitmap icon, String title, String info, Object embed)
        {
            this.icon = icon;
            this.title = title;
            this.info = info;
            this.embed = embed;
        }

        public Bitmap getIcon()
        {
            return icon;
        }

        public String getTitle()
        {
            return title;
        }

        public String getInfo()
        {
            return info;
        }

        public Object getEmbed()
        {
            return embed;
        }
    }
}
